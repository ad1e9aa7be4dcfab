/*
 * Decides whether the player has premium access from values kept in PlayerPrefs. HasPremium first
 * checks three permanent flags for the value 1, then falls back to HasSubscription, which reads
 * stored Unix-second expiry strings. UpdatePremium takes server data for a user and reconciles the
 * two sides. It can push a longer local subscription to the server, set the permanent flag from
 * the user's old roles, and set or clear the subscription keys that HasSubscription reads.
 */
using DorvaVia;
using System;
using UnityEngine;

public class Premium : MonoBehaviour
{

	public static string PREMIUM_FLAG = "Pr";
	public static string STORE_PREMIUM_FLAG = "StorePremiumFlag";
	public static string OLD_PREMIUM_FLAG = "Old_TEG_Premium-User-Android";
	public static string EXPIRATION_DATE = "Exp";

	public static string S_FLAG = "S";
	public static string S_EXPIRATION_DATE = "S_Exp";

	public static bool HasPremium ()
	{
		// A key that exists with any value other than 1 counts as not premium.
		if (PlayerPrefs.HasKey (PREMIUM_FLAG) && PlayerPrefs.GetInt (PREMIUM_FLAG) == 1 || PlayerPrefs.HasKey (OLD_PREMIUM_FLAG) && PlayerPrefs.GetInt (OLD_PREMIUM_FLAG) == 1 || PlayerPrefs.HasKey (STORE_PREMIUM_FLAG) && PlayerPrefs.GetInt (STORE_PREMIUM_FLAG) == 1) {
			return true;
		}

		return HasSubscription ();
	}

    public static bool HasSubscription()
    {
        double i = 0;
        // Exp holds Unix seconds as a string. It only grants access while the stored moment is
        // after the current UTC time.
        if (PlayerPrefs.HasKey(EXPIRATION_DATE) && double.TryParse(PlayerPrefs.GetString(EXPIRATION_DATE), out i))
        {
            DateTime localDate = DateHelper.UnixTimeStampToDateTime(i);
            if (localDate.CompareTo(DateTime.UtcNow) > 0)
            {
                return true;
            }
        }
        // With the S flag present, access is granted if S_Exp is missing, if it cannot be parsed
        // as a number, or if it lies in the future. For example, "0" means 1970, which has passed,
        // so the result is false.
        if (PlayerPrefs.HasKey(S_FLAG))
        {
            if (PlayerPrefs.HasKey(S_EXPIRATION_DATE))
            {
                i = 0;
                if (!double.TryParse(PlayerPrefs.GetString(S_EXPIRATION_DATE), out i))
                {
                    return true;
                }
                DateTime date = DateHelper.UnixTimeStampToDateTime(i);
                if (date.CompareTo(DateTime.UtcNow) > 0)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// StorePremiumFlag and Exp are not deleted, so HasPremium can still return true afterwards.
	/// </summary>
	public static void CleanSubscriptionAndPremiumFlags ()
	{
		PlayerPrefs.DeleteKey (OLD_PREMIUM_FLAG);
		PlayerPrefs.DeleteKey (S_FLAG);
		PlayerPrefs.DeleteKey (S_EXPIRATION_DATE);
		PlayerPrefs.DeleteKey (PREMIUM_FLAG);
	}

	/// <summary>
	/// The local subscription is sent to the server only when the stored Exp is later than the
	/// server's expiry. Both stored dates go through double.Parse, which throws if the stored text
	/// is not numeric.
	/// </summary>
	public static void UpdatePremium (User user, DateTime serverExpirationDate, string message)
	{
		//1) Update server subs

		if (PlayerPrefs.HasKey (EXPIRATION_DATE) && PlayerPrefs.HasKey ("PurchaseDate") && DateHelper.UnixTimeStampToDateTime (double.Parse (PlayerPrefs.GetString (EXPIRATION_DATE))) > serverExpirationDate) {
			DateTime localExpirationDate = DateHelper.UnixTimeStampToDateTime (double.Parse (PlayerPrefs.GetString (EXPIRATION_DATE)));
			DateTime localPurchaseDate = DateHelper.UnixTimeStampToDateTime (double.Parse (PlayerPrefs.GetString ("PurchaseDate")));

			if (PlayerPrefs.HasKey ("SubscriptionId") && PlayerPrefs.HasKey ("Token")) {
				Debug.Log ("Update server subscription");
				Subscription subscription = new Subscription ();
				subscription.userId = user.id;
				// DateTime.ToString uses the current culture's format, so the text sent depends on
				// the device locale.
				subscription.effectiveDate = localPurchaseDate.ToString ();
				subscription.expirationDate = localExpirationDate.ToString ();
				// Builds the duration text: 1 gives "1MONTH" and 3 gives "3MONTHS".
				subscription.duration = StoreController.Instance.GetItemMonthDuration (PlayerPrefs.GetString ("SubscriptionId")) == 1 ? StoreController.Instance.GetItemMonthDuration (PlayerPrefs.GetString ("SubscriptionId")) + "MONTH" : StoreController.Instance.GetItemMonthDuration (PlayerPrefs.GetString ("SubscriptionId")) + "MONTHS";
				subscription.subscriptionTypeId = "GooglePlay";
				subscription.recurrent = true;
				subscription.active = true;
				subscription.token = PlayerPrefs.GetString ("Token");
				ElvitroManager.userServices.CreateSubscription (subscription);
			} else {
				Debug.Log ("Cannot update server subscription (no token or subscription id)");
			}
		}

		//2) Update premium flag if user.oldpremiumuserroles contain premium flag

		bool needUpfateOldPremiumFlag = false;

		foreach (string itemId in user.oldPremiumUserRoles) {
			if (itemId.Equals (OLD_PREMIUM_FLAG)) {
				needUpfateOldPremiumFlag = true;
				break;
			}
		}

		if (needUpfateOldPremiumFlag) {
			Debug.Log ("Update local premium");
			// This only ever sets the flag. A user without the role keeps any flag already stored.
			PlayerPrefs.SetInt (PREMIUM_FLAG, 1);
		}

		//3) check subscription info
		if (user.hasActiveSubscription) {
			PlayerPrefs.SetInt (S_FLAG, 1);

			// When the server expiry is DateTime.MinValue, the old S_Exp is kept. If none was
			// stored, HasSubscription treats the S flag alone as active.
			if (serverExpirationDate > DateTime.MinValue) {
				PlayerPrefs.SetString (S_EXPIRATION_DATE, DateHelper.DateTimeToUnixTimestamp (serverExpirationDate).ToString ());
			}
		} else {
			PlayerPrefs.DeleteKey (S_FLAG);
			PlayerPrefs.DeleteKey (S_EXPIRATION_DATE);
		}
	}

	static void PurchaseResultCallback (string message)
	{
		Debug.Log ("Premium: update server premium callback message=" + message);
	}
}
