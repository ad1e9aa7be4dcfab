/*
 * Wraps a finished WWW request as a status code, plus a JSON body that is parsed from the response
 * text only on success.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace CalneLin {
    public class APIResult {
        public int StatusCode { get; set; }
        public JSONObject Body { get; set; }

        public APIResult(WWW www) {
            Debug.Log("API Result created");
            if(string.IsNullOrEmpty(www.error)) {
                Body = new JSONObject(www.text);
                StatusCode = 200;
            }
            else {
                try {
                    // Reads the first run of three digits in the error, so "404 Not Found" gives
                    // 404; if there is none, parsing the empty match fails and 500 is used.
                    StatusCode = int.Parse(
                      Regex.Match(www.error, "[0-9]{3}").Value
                    );
                }
                catch {
                    StatusCode = 500;
                    Debug.LogError(www.error);
                }
            }
            Debug.Log("API Result body: " + Body);
        }
    }

}
