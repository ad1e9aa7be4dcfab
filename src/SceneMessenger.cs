/*
 * Forwards a close-session request to the main menu controller, then destroys its own object.
 */
using UnityEngine;

public class SceneMessenger : MonoBehaviour
{
    public void CloseSession()
    {
        MainMenuViewController.Instance.CloseSession();
        Destroy(gameObject);
    }
}
