/*
 * Client for an HTTP billing service. initialize reads the server clock and then requests an ANI
 * for the user; later calls subscribe, check a PIN or discard a PIN. Each signed request turns the
 * local clock into server time using the offset captured at initialize, then hashes the apk
 * secret, apk id, user id, request counter and timestamp (plus the PIN where one is sent) with
 * SHA-1. Every call goes through post, which increments gh_request_counter after reading each
 * response, so each requestId differs from the one before. Without initialize, both reference
 * timestamps are 0, and the derived timestamp is just local Unix time.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using SimpleJSON;

public class CarrierBillingPersonal : ICarrierBillingPersonal
{
    /// <summary>
    /// Server Unix seconds as returned at initialize. local_ref_timestamp is read just after that
    /// reply arrives.
    /// </summary>
    private int gh_ref_timestamp;
    private int local_ref_timestamp;
    private string ani = string.Empty;
    private const string apk_id = "YOUR_APK_ID";
    private const string apk_secret = "YOUR_APK_SECRET";
    /// <summary>
    /// Counts completed posts. After initialize it is 2 (one for server time, one for requestAni,
    /// which itself signed with 1), so the first subscribe signs with 2.
    /// </summary>
    private int gh_request_counter;

    public CarrierBillingPersonal ()
    {

    }

    /// <summary>
    /// Returns the status description of the last request. The ANI is requested only when the
    /// server-time reply's description is "OK".
    /// </summary>
    public string initialize(string userId)
    {
        string statusResponse = string.Empty;
        gh_ref_timestamp = getServerTime(out statusResponse);
        // Local Unix seconds truncated to int, paired with gh_ref_timestamp to form the clock
        // offset.
        local_ref_timestamp = (int) (System.DateTime.UtcNow.Subtract (new DateTime (1970,1,1))).TotalSeconds;

        if(statusResponse == "OK")
        {
            ani = requestAni(userId, out statusResponse);
        }
        return statusResponse;
    }

    /// <summary>
    /// The body is written only for POST. For GET the data bytes are still measured and
    /// ContentLength is set, but nothing is sent. statusResponse is the HTTP status description.
    /// The counter is incremented only after the full response has been read.
    /// </summary>
    private JSONNode post(string method, string url, string data, out string statusResponse)
    {
        WebRequest request = WebRequest.Create (url);
        request.Method = method;
        string postData = data;
        byte[] byteArray = Encoding.UTF8.GetBytes (postData);
        request.ContentType = "application/x-www-form-urlencoded";
        request.ContentLength = byteArray.Length;
        Stream dataStream = null;
        if(method == "POST")
        {
            dataStream = request.GetRequestStream ();
            dataStream.Write (byteArray, 0, byteArray.Length);
            dataStream.Close ();
        }
        WebResponse response = request.GetResponse ();
        statusResponse = ((HttpWebResponse) response).StatusDescription;
        dataStream = response.GetResponseStream ();
        StreamReader reader = new StreamReader (dataStream);
        string responseFromServer = reader.ReadToEnd ();
        reader.Close ();
        dataStream.Close ();
        response.Close ();
        gh_request_counter++;
        JSONNode responseJson = JSON.Parse (responseFromServer);
        return responseJson;
    }

    private int getServerTime(out string statusResponse)
    {
        string url = "http://billing.example/Server/getServerTime";
        string postData = string.Empty;

        JSONNode responseJson = post ("GET", url, postData, out statusResponse);
        return responseJson ["data"]["serverTime"].AsInt;
    }

    /// <summary>
    /// Hashes the ASCII bytes of str and formats each byte as two lowercase hex digits, giving a
    /// 40-character string.
    /// </summary>
    private static string GetSHA1 (string str)
    {
        SHA1 sha = SHA1.Create();
        ASCIIEncoding asciiEncoding = new ASCIIEncoding ();
        byte[] byteArray = null;
        StringBuilder stringBuilder = new StringBuilder ();

        byteArray = sha.ComputeHash(asciiEncoding.GetBytes(str));
        for (int i = 0; i < byteArray.Length; i++)
        {
            stringBuilder.AppendFormat("{0:x2}", byteArray[i]);
        }
        return stringBuilder.ToString();
    }

    private string requestAni(string userId, out string statusResponse)
    {
        // Example: the server said 1000 when the local clock read 990, and the local clock now
        // reads 1005, so ref_timestamp = 1000 + (1005 - 990) = 1015.
        int ref_timestamp = gh_ref_timestamp + ((int) System.DateTime.UtcNow.Subtract (new DateTime (1970,1,1)).TotalSeconds - local_ref_timestamp);
        // The signed string is a plain concatenation with no separators. The same counter and
        // timestamp values go into the JSON body below.
        string str = apk_secret + apk_id + userId + gh_request_counter + ref_timestamp;
        string sha = GetSHA1 (str);
        string url = "http://billing.example/user/requestAni";

        // The body is assembled as JSON text by concatenation and sent through post as a POST.
        string postData = "{\"apkId\": \"" + apk_id + "\", \"installationId\": \"" + userId + "\", \"requestId\": " + gh_request_counter + ", \"timestamp\": " + ref_timestamp + ", \"signature\": \"" + sha + "\", \"d3bugs1gn4tur3\": true}";

        JSONNode responseJson = post ("POST", url, postData, out statusResponse);
        string ani = responseJson ["data"] ["ani"].ToString ();
        return ani;
    }

    /// <summary>
    /// Returns the value stored by initialize, or an empty string if no ANI was fetched.
    /// </summary>
    public string getAni()
    {
        return ani;
    }

    /// <summary>
    /// Uses the same signing and body as requestAni against a different endpoint. success is read
    /// from data.success.
    /// </summary>
    public string suscribePersonal(string userId, out int success)
    {
        string statusResponse = string.Empty;
        int ref_timestamp = gh_ref_timestamp + ((int) System.DateTime.UtcNow.Subtract (new DateTime (1970,1,1)).TotalSeconds - local_ref_timestamp);
        string str = apk_secret + apk_id + userId + gh_request_counter + ref_timestamp;
        string sha = GetSHA1 (str);
        string url = "http://billing.example/user/suscriptionRequest";
        string postData = "{\"apkId\": \"" + apk_id + "\", \"installationId\": \"" + userId + "\", \"requestId\": " + gh_request_counter + ", \"timestamp\": " + ref_timestamp + ", \"signature\": \"" + sha + "\", \"d3bugs1gn4tur3\": true}";

        JSONNode responseJson = post ("POST", url, postData, out statusResponse);
        success = responseJson ["data"] ["success"].AsInt;
        return statusResponse;
    }

    public string checkPinPersonal(string userId, string pin, out int success)
    {
        string statusResponse = string.Empty;
        int ref_timestamp = gh_ref_timestamp + ((int) System.DateTime.UtcNow.Subtract (new DateTime (1970,1,1)).TotalSeconds - local_ref_timestamp);
        // The PIN is appended after the timestamp in the signed string and is also sent in the
        // body as validationCode.
        string str = apk_secret + apk_id + userId + gh_request_counter + ref_timestamp + pin;
        string sha = GetSHA1 (str);
        string url = "http://billing.example/user/checkTransactionCode";

        string postData = "{\"apkId\": \"" + apk_id + "\", \"installationId\": \"" + userId + "\", \"requestId\": " + gh_request_counter + ", \"timestamp\": " + ref_timestamp + ", \"validationCode\": \"" + pin + "\", \"signature\": \"" + sha + "\", \"d3bugs1gn4tur3\": true}";

        JSONNode responseJson = post ("POST", url, postData, out statusResponse);
        success = responseJson ["data"] ["success"].AsInt;
        return statusResponse;
    }

    public string discardPinPersonal(string userId, string pin, out int success)
    {
        string statusResponse = string.Empty;
        int ref_timestamp = gh_ref_timestamp + ((int) System.DateTime.UtcNow.Subtract (new DateTime (1970,1,1)).TotalSeconds - local_ref_timestamp);
        string str = apk_secret + apk_id + userId + gh_request_counter + ref_timestamp + pin;
        string sha = GetSHA1 (str);
        string url = "http://billing.example/user/discardCode";

        string postData = "{\"apkId\": \"" + apk_id + "\", \"installationId\": \"" + userId + "\", \"requestId\": " + gh_request_counter + ", \"timestamp\": " + ref_timestamp + ", \"validationCode\": \"" + pin + "\", \"signature\": \"" + sha + "\", \"d3bugs1gn4tur3\": true}";

        JSONNode responseJson = post ("POST", url, postData, out statusResponse);

        // Unlike the other calls, success is not read from data.success. It is 1 only when the
        // top-level statusPlatformCode equals 25.
        if (responseJson["statusPlatformCode"].AsInt == 25)
        {
            success = 1;
        }
        else
        {
            success = 0;
        }
        return statusResponse;
    }
}
