/*
 * Keeps a name-to-id map of server achievements and reports unlocked achievements for the current
 * user through ElvitroManager.achievementServices. Awake hooks the service events and then
 * requests the list, whose callback fills the map; until then the map is null. setAchievement
 * turns a local index into a tag, looks up its server id and asks for creation once per id. The
 * creation callback maps that id back to its index and adds it to the stored player's
 * achievementsThisGame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaVia;

public class AchievementManager : MonoBehaviour
{
    public List<string> AchivTags;
    public List<Sprite> AchivSprites;
    private Player player;

    /// <summary>
    /// key = nombre, value = id
    /// </summary>
    public Dictionary<string, string> achievements;
    /// <summary>
    /// Holds the server ids already sent for creation, so setAchievement requests each id at most
    /// once while this object lives.
    /// </summary>
    private HashSet<string> createdAchievements;

    public static AchievementManager Instance
    {
        get
        {
            // Searches the loaded scene on every access rather than caching a reference.
            return FindObjectOfType(typeof(AchievementManager)) as AchievementManager;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        createdAchievements = new HashSet<string>();

        // The events are hooked up before the list is requested, so the reply already has a
        // handler.
        SuscribeElvitroEvents();

        GetAchivementsIds();
    }

    public void AddToCreatedAchievement(string achievementId)
    {
    	createdAchievements.Add(achievementId);
	}

    void SuscribeElvitroEvents()
    {
        ElvitroManager.achievementServices.onAchievementCreated += AchievementCreatedCallback;

        ElvitroManager.achievementServices.onGetAchievements += GetAchievementsCallback;
    }

    public void GetAchivementsIds()
    {
        ElvitroManager.achievementServices.GetAchievements();
    }

    void GetAchievementsCallback(List<Achievement> achivementsParam)
    {
        // Rebuilds the map from scratch on each reply; a repeated name would make Add throw.
        achievements = new Dictionary<string, string>();

        foreach(Achievement achievement in achivementsParam)
        {
            achievements.Add(achievement.name, achievement.id);
        }
    }

    /**
     * set an achieve right
     */
    public void setAchievement(int id, Player playerParam)
    {
        // The index picks a tag from AchivTags, and that tag is the key into achievements. A tag
        // the server did not list throws KeyNotFoundException, which the catch only logs. When no
        // user is logged in, nothing happens.
        string achievementName = Instance.getAchievementTag(id);

        if(Singleton<UserData>.instance.GetUser() != null)
        {
            UserAchievement achievementElement = new UserAchievement();

            achievementElement.userId = Singleton<UserData>.instance.GetUser().id;
            
            try
            {
                achievementElement.achievementId = achievements[achievementName] == null ? string.Empty : achievements[achievementName].ToString();
                // Stored so that AchievementCreatedCallback knows whose achievementsThisGame to
                // update.
                player = playerParam;

                if(!createdAchievements.Contains(achievementElement.achievementId))
                {
                    ElvitroManager.achievementServices.CreateAchievement(achievementElement);
                    
                    createdAchievements.Add(achievementElement.achievementId);
                }            
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }            
        }
    }

    public Dictionary<string, string> GetInternalAchievement()
    {
        return achievements;
    }

    public List<string> GetAchievementsIds()
    {
        List<string> list = new List<string>();

        foreach(KeyValuePair<string, string> entry in achievements)
        {
            list.Add(entry.Value);
        }

        return list;
    }

    void AchievementCreatedCallback(UserAchievement userAchievement)
    {
        try
        {
            // Does a reverse lookup: it finds the name whose id matches, then that name's position
            // in AchivTags. With no match, FirstOrDefault gives null and IndexOf gives -1, which
            // is still added. Any exception, such as a null player, is silently swallowed.
            int achievementId = AchivTags.IndexOf(achievements.Keys.FirstOrDefault(s => achievements[s] == userAchievement.achievementId));
            player.achievementsThisGame.Add(achievementId);
        }
        catch
        {

        }
    }

	public string getAchievementTag(int id)
	{
		return AchivTags[id];
	}

	public Sprite getAchievementSprite(int id)
	{
		return AchivSprites[id];
	}

	public string getAchievementName(int id)
	{
		return Localization.Instance.Localize ("AchivName"+id);
	}

	public string getAchievementDescription(int id)
	{
		return Localization.Instance.Localize ("AchivDesc"+id);
	}
}
