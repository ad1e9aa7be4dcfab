using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DorvaVia;
using Facebook.Unity;


/// <summary>
/// Data of the logged user
/// </summary>
public class UserData : Singleton<UserData>
{
    private User user;
    private List<UserAchievement> achievements;
    public UserData() { }

    private void Awake()
    {
        //Load user from playerprefs
        user = string.IsNullOrEmpty(PlayerPrefs.GetString("UserDataPrefs")) || !PlayerPrefs.HasKey("UserDataPrefs") ?
            null :
            User.CreateUserFromJson(new JSONObject(PlayerPrefs.GetString("UserDataPrefs")));
    }
    void Start()
    {
        SuscribeToEvents();
    }

    #region Public Methods
    public User GetUser()
    {
        return user;
    }

    /// <summary>
    /// Clears the stored user data.
    /// </summary>
    public void ClearUser()
    {
        user = null;
        achievements = null;

        //Clear Playerprefs
        PlayerPrefs.DeleteKey("UserDataPrefs");
    }

    /// <summary>
    /// Retuns the acievements of the current user
    /// </summary>
    /// <returns>List of user achievements</returns>
    public List<UserAchievement> GetAchievements()
    {
        return achievements;
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Callback when authentication and/or update is successfull.
    /// </summary>
    /// <param name="userCallback">User callback.</param>
    /// <param name="code">Code.</param>
    public void LogInCallBack(User userCallback, string code)
    {

        user = userCallback;
        // Saved under the same key Awake reads, so the user is restored on the next launch.
        PlayerPrefs.SetString("UserDataPrefs", user.ConvertUserToJson().ToString());
        FindAchievement();
    }

    /// <summary>
    /// Async request to the backend to find the user's achievements
    /// </summary>
    public void FindAchievement()
    {
        if (user != null && achievements == null)
        {
            // Set to an empty list before the request, so a second sign-in callback neither
            // subscribes nor requests again. GetAchievements returns it empty until the result
            // arrives.
            achievements = new List<UserAchievement>();
            ElvitroManager.achievementServices.onAchievementsFound += AchievementsFound;
            StartCoroutine(WaitForAchievementManager());
        }
    }
    IEnumerator WaitForAchievementManager()
    {
        // The achievement ids come from AchievementManager, so the request waits until its
        // internal achievements are loaded.
        yield return new WaitUntil(() =>
        {
            return AchievementManager.Instance.GetInternalAchievement() != null;
        });
        ElvitroManager.achievementServices.FindAchievements(user.id, AchievementManager.Instance.GetAchievementsIds());
    }
    public void AchievementsFound(List<UserAchievement> userAchievements)
    {
        achievements = userAchievements;
        achievements.ForEach(a => { AchievementManager.Instance.AddToCreatedAchievement(a.achievementId); });

        // Unsubscribed after the first result so later results don't replace this list.
        ElvitroManager.achievementServices.onAchievementsFound -= AchievementsFound;
    }
    #endregion

    #region Private Methods
    private void SuscribeToEvents()
    {
        // Account creation and sign-in take the same path.
        ElvitroManager.userServices.onAuthSuccessfull += LogInCallBack;
        ElvitroManager.userServices.onCreateSuccessfull += LogInCallBack;
    }
    #endregion
}
