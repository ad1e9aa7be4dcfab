/*
 * Contract for email login, email and Facebook registration, a subscription check on an App42 SDK
 * user, and an image lookup by email.
 */
using UnityEngine;

public interface IJDSManager {
	void Login (string email, string password);
	void RegisterMail (string email, string password);
	void RegisterFacebook(string userId, string userName, string email);
    void IsSubscribed(com.shephertz.app42.paas.sdk.csharp.user.User user);
    void getUrlImage(string email);
}
