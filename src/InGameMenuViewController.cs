/*
 * Drives the in-game menu overlay: opening and closing it, swapping between the menu list and a
 * single selected sub-panel, and handling the back button. DirectFromGame records whether the
 * current back-button sequence began from gameplay, which decides whether a second press closes
 * the overlay or only returns to the menu list.
 */
using UnityEngine;

public class InGameMenuViewController : MonoBehaviour
{
    public GameObject menuPanel;
    public GameObject currentSelectedPanel;
	public GameViewController gameViewController;
    public GameObject ExitPanel;
    public GameObject panel;
    public bool DirectFromGame = false;
     
    
    public static InGameMenuViewController Instance
    {
        get
        {
            return FindObjectOfType(typeof(InGameMenuViewController)) as InGameMenuViewController;
        }
    }

    public void BackButtonPressed()
    {
        // DirectFromGame becomes true when the overlay is closed, and flips when it is open. Trace
        // from gameplay with an unfinished game: the first press gives true, opens the overlay and
        // shows ExitPanel. The second press flips it to false; ExitPanel is active, so BackToMenu
        // shows the menu list. The third press flips it back to true; ExitPanel is now inactive,
        // so it is shown again.
        DirectFromGame = (gameObject.activeInHierarchy == true ? (DirectFromGame == true ? false : true) : true);
        Open();
        if (DirectFromGame)
        {
            if (currentSelectedPanel.activeInHierarchy)
            {
                if (!gameViewController.game.Finished)
                {
                    BackToMenu();
                }
                Close();
            }else{
                showPanel(ExitPanel);                
            }
        }
        else
        {
            if (currentSelectedPanel.activeInHierarchy)
            {
                if (!gameViewController.game.Finished)
                {//si finalizo se queda en el panel info
                    BackToMenu();
                }
                
            }
            else
            {
                Close();
            }
        }
    }

    public void Open()
    {
        AudioManager.instance.PlaySfx("snd_MapMenu");
		gameObject.SetActive(true);
    }
    public void Close()
    {
        AudioManager.instance.PlaySfx("snd_back");
        gameObject.SetActive(false);
        DirectFromGame = false;
    }

    public void BackToMenu()
    {
        AudioManager.instance.PlaySfx("snd_back");
        currentSelectedPanel.SetActive(false);
        if (gameViewController.game.Finished)
        {//si finalizo se queda en el panel info
            panel.SetActive(false);
        }
        else
        {
            menuPanel.SetActive(true);   
        }
        DirectFromGame = false;
    }

    /// <summary>
    /// The parameter shadows the panel field, so that field is left unchanged. Only
    /// currentSelectedPanel is replaced, which is the panel later presses of the back button check.
    /// </summary>
    public void showPanel(GameObject panel)
    {
        AudioManager.instance.PlaySfx("snd_button");
        menuPanel.SetActive(false);
        currentSelectedPanel = panel;
        currentSelectedPanel.SetActive(true);
    }

}
