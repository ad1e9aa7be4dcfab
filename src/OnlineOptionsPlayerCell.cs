/*
 * Handles one seat in the online room setup. Clicking cycles the seat from open to human to CPU to
 * closed and back to open, updating its sprite and label, while
 * CreateRoomViewController.blockedUsers counts the closed seats. Hovering swaps in the pressed
 * sprite for the current state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OnlineOptionsPlayerCell : MonoBehaviour
{
    public Image mainImg;
    public Image textBackgroundImg;
    public int position;
    public List<Image> tintImg;
    public bool cpu = false;
    public bool human = false;
    public bool blocked = false;
    public Text playerName;
    public Sprite Plus;
    public Sprite PlusPr;
    public Sprite Pc;
    public Sprite PcPr;
    public Sprite join;
    public Sprite joinPr;
    public Sprite closed;
    public Sprite closedPr;

    public void onHover(){
        // The flags are checked human, then cpu, then blocked, so the first true flag picks the
        // sprite.
        if(human){
            this.mainImg.sprite = this.joinPr;
        }else if(cpu){
            this.mainImg.sprite = this.PcPr;
        }else if(blocked){
            this.mainImg.sprite = this.closedPr;
        }else{
            this.mainImg.sprite = this.PlusPr;
        }
    }

    public void offHover(){
        if(human){
            this.mainImg.sprite = this.join;
        }else if(cpu){
            this.mainImg.sprite = this.Pc;
        }else if(blocked){
            this.mainImg.sprite = this.closed;
        }else{
            this.mainImg.sprite = this.Plus;
        }
    }

    void Start(){
        // Each label background takes the colour for its position. Seat 0 also tints every tintImg
        // and shows the stored PlayerID, while the other seats hide the parent of their first tint
        // image.
        this.textBackgroundImg.color = ColorManager.getColor(this.position);
        if(this.position == 0){
            foreach(Image image in tintImg){
                image.color = ColorManager.getColor(0);
            }
            playerName.text = PlayerPrefs.GetString("PlayerID");
        }else{
            tintImg[0].gameObject.transform.parent.gameObject.SetActive(false);
        }

        if(!Premium.HasPremium()){
            // Without premium, seats 4 and 5 start with the closed sprite and label, and are added
            // to blockedUsers.
            if(this.position == 4 || this.position == 5){
                CreateRoomViewController.Instance.blockedUsers++;
                this.mainImg.sprite = this.closedPr;
                playerName.text = "Cerrado";
            }
        }
    }

    public void click(){
        if(human){
            human = false;
            cpu = true;
            this.mainImg.sprite = this.PcPr;
            playerName.text = getText();
        }else if(cpu){
            cpu = false;
            blocked = true;

            CreateRoomViewController crvc = CreateRoomViewController.Instance;
            // Closing is refused once blockedUsers reaches 4 for the strategic type or 2 for the
            // objective type, and the seat goes straight back to open. For example, with the
            // objective type and 2 seats closed, clicking a CPU seat opens it.
            if((crvc.gameType == GameType.STRATEGIC_GAME_TYPE && crvc.blockedUsers == 4)
              || (crvc.gameType == GameType.OBJECTIVE_GAME_TYPE && crvc.blockedUsers == 2)){
                this.blocked = false;
                this.mainImg.sprite = this.PlusPr;
                playerName.text = "Nuevo jugador";
            }else{
                crvc.blockedUsers++;
                this.mainImg.sprite = this.closedPr;
                playerName.text = Localization.Instance.Localize("Closed");
            }
        }else if(blocked){
            this.blocked = false;
            this.mainImg.sprite = this.PlusPr;
            // Reopening a closed seat gives back its slot in the closed-seat count.
            CreateRoomViewController.Instance.blockedUsers--;

            playerName.text = "Nuevo jugador";
        }else{
            this.mainImg.sprite = this.joinPr;
            human = true;
            playerName.text = "Abierto " ;
        }
    }

    private string getText(){

        // Positions 0 to 5 map to localized bot names; any other position returns null.
        switch (this.position) {
            case 0:
                return Localization.Instance.Localize("BotName0");
            case 1:
                return Localization.Instance.Localize("BotName1");
            case 2:
                return Localization.Instance.Localize("BotName2");
            case 3:
                return Localization.Instance.Localize("BotName3");
            case 4:
                return Localization.Instance.Localize("BotName4");
            case 5:
                return Localization.Instance.Localize("BotName5");
            default:
                return null;
        }
    }
}
