/*
 * Two selectors point at each other through otherType, and selecting one deselects the other. The
 * selected type is pushed to the offline options controller when one exists, and to the
 * room-creation controller when it does not.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTypeSelector : MonoBehaviour
{
    public GameType gameType;
    public bool enabled;
    public Toggle includeDestructionObjetivesToggle;
    public Text includeDestructionObjectivesText;
    public int minPlayers;
    public GameTypeSelector otherType;

    /// <summary>
    /// The label colour is captured in Awake so that enable can restore it after disable greys the
    /// label.
    /// </summary>
    private Color textColor;

    void Awake()
    {
        if(includeDestructionObjectivesText != null){
            textColor = this.includeDestructionObjectivesText.color;
        }

        if(gameType == GameType.OBJECTIVE_GAME_TYPE){
            disable();
        }
    }

    public void SetType(){
        AudioManager.instance.PlaySfx("snd_button");

        // Only a selector that is not already selected is enabled, so tapping the active type just
        // plays the click sound.
        if(!this.enabled)
            enable();
    }

    public void disable(){
        this.enabled = false;
        if(!otherType.enabled){
            OfflineGameOptionsViewController ogovc = OfflineGameOptionsViewController.Instance;

            if(ogovc != null){
                ogovc.minPlayerQty = 7;
            }
        }


        if(includeDestructionObjetivesToggle != null){
            includeDestructionObjetivesToggle.interactable = false;
            // The label is recoloured whenever the toggle is assigned, so both references must be
            // set together.
            includeDestructionObjectivesText.color = new Color(0.39f, 0.32f, 0.26f);
        }
    }

    public void enable(){
        if(includeDestructionObjetivesToggle != null){
            includeDestructionObjetivesToggle.interactable = true;
            includeDestructionObjectivesText.color = textColor;
        }
        // Order matters here. The other selector's disable still sees this one as unselected and
        // writes 7 to minPlayerQty, and the assignment below then replaces that with this
        // selector's minPlayers.
        if(otherType.enabled)
            otherType.disable();

        this.enabled = true;

        // Online doesn't use this Controller
        OfflineGameOptionsViewController ogovc = OfflineGameOptionsViewController.Instance;
        if(ogovc != null){
            ogovc.minPlayerQty = minPlayers;
        }else{
            CreateRoomViewController myCreateRoomViewController = CreateRoomViewController.Instance;
            myCreateRoomViewController.gameType = this.gameType;
        }
    }
}
