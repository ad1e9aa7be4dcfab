/*
 * Lets other code switch the news button's interactivity on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class WhatsNewButton : MonoBehaviour {

    public Button newsButton;

    public void SetInteractable(bool active)
    {
        newsButton.interactable = active;
    }
}
