/*
 * Stores a user's name, mail, id and subscription flag on a scene component through plain getters
 * and setters. isSuscribed starts false, and the strings stay null until they are set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using Facebook.Unity;

public class ZENVOBEXUser : MonoBehaviour {

    string userName;

    string mail;

    string userId;

    bool isSuscribed = false;

    public string getUserName()
    {
        return userName;
    }

    public string getMail()
    {
        return mail;
    }

    public string getUserId()
    {
        return userId;        
    }

    public bool getIsSuscribed()
    {
        return isSuscribed;
    }

    public void setUserName(string userName)
    {
        this.userName = userName;
    }

    public void setMail(string mail)
    {
        this.mail = mail;
    }

    public void setUserId(string userId)
    {
        this.userId = userId;
    }

    public void setIsSuscribed(bool isSuscribed)
    {
        this.isSuscribed = isSuscribed;
    }

}
