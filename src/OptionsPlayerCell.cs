/*
 * Handles one seat in the offline game setup. Clicking cycles the seat from empty to human to CPU
 * and back to empty. An empty seat goes straight to CPU when restricted mode already has a human.
 * playerAmount rises when a seat fills and falls when it empties, and the human count goes through
 * addHuman and removeHuman. The stored PlayerName goes to a seat only while the PlayerAdded
 * preference reads false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class OptionsPlayerCell : MonoBehaviour
{
    public Image mainImg;
    public Image textBackgroundImg;
    public int position;
    public bool cpu = false;
    public bool human = false;
    public InputField playerName;
    public Sprite Plus;
    public Sprite PlusPr;
    public Sprite Pc;
    public Sprite PcPr;
    public Sprite join;
    public Sprite joinPr;
    public Sprite locked;

    public GameObject hitbox;
    private TouchScreenKeyboard keyboard;
    private IEnumerator keyboardRutine;
    private bool isMainPlayer = false;

    public OfflineGameOptionsViewController ofvc;
    /// <summary>
    /// Set the first time click makes the seat human, and never cleared here.
    /// </summary>
    public bool hasBeenHumanAtLeastOnce = false;

    public void onHover(){
        // Seat 0 with a stored name keeps its sprite on hover.
        if(position == 0 && PlayerPrefs.HasKey("PlayerName")){
            return;
        }

        if(human){
            this.mainImg.sprite = this.joinPr;
        }else if(cpu){
            this.mainImg.sprite = this.PcPr;
        }else{
            this.mainImg.sprite = this.PlusPr;
        }
    }

    public void offHover(){
        if(position == 0 && PlayerPrefs.HasKey("PlayerName")){
            return;
        }

        if(human){
            this.mainImg.sprite = this.join;
        }else if(cpu){
            this.mainImg.sprite = this.Pc;
        }else{
            this.mainImg.sprite = this.Plus;
        }
    }

    void Start(){
        this.textBackgroundImg.color = ColorManager.getColor(this.position);
    }

    public void Init(){
        if(position == 0 && PlayerPrefs.HasKey("PlayerName")){
            playerName.text = PlayerPrefs.GetString("PlayerName");
            this.mainImg.sprite = this.join;
            human = true;
            OfflineGameOptionsViewController.Instance.playerAmount++;
            OfflineGameOptionsViewController.Instance.addHuman();
            PlayerPrefs.SetString("PlayerAdded", "true");
            isMainPlayer = true;
        }
    }

    public void click(){
        // In restricted mode, seats 3 and above ignore clicks.
        if(OfflineGameOptionsViewController.Instance.restricted && this.position >= 3){
            return;
        }

        AudioManager.instance.ForcePlaySfx("snd_button");

        // An empty seat becomes human unless restricted mode already has a human. In that case it
        // falls through to the CPU branch below.
        if (!this.cpu && !this.human && (OfflineGameOptionsViewController.Instance.humans <= 0
                                         || !ofvc.restricted)) {
            hasBeenHumanAtLeastOnce = true;
            this.mainImg.sprite = this.joinPr;
            human = true;
            playerName.interactable = true;

            // bool.Parse throws if PlayerAdded is missing or not a Boolean string, so that key
            // must be set whenever PlayerName exists.
            if(PlayerPrefs.HasKey("PlayerName") && !bool.Parse(PlayerPrefs.GetString("PlayerAdded"))){
                playerName.text = PlayerPrefs.GetString("PlayerName");
                PlayerPrefs.SetString("PlayerAdded", "true");
                isMainPlayer = true;
            }else{
                // For example, seat 2 is labelled with the localized "Player" text, a space and 3.
                playerName.text = Localization.Instance.Localize("Player") + " " + (this.position + 1);
            }

            OfflineGameOptionsViewController.Instance.addHuman();
            OfflineGameOptionsViewController.Instance.playerAmount++;
        }else{
            if(cpu){
                this.mainImg.sprite = this.PlusPr;
                this.cpu = false;
                playerName.text = Localization.Instance.Localize("NewPlayer");
                OfflineGameOptionsViewController.Instance.playerAmount--;
                playerName.interactable = false;
                // Closes an on-screen keyboard still open for this seat and stops the coroutine
                // reading it.
                if(keyboard != null && keyboard.active){
                    StopCoroutine(keyboardRutine);
                    keyboard.active = false;
                    keyboard = null;
                }
            }else{
                if(human){
                    // Going from human to CPU keeps the seat filled, so only the human count
                    // changes. Releasing the stored name lets another seat take it.
                    OfflineGameOptionsViewController.Instance.removeHuman();
                    if(isMainPlayer){
                        PlayerPrefs.SetString("PlayerAdded", "false");
                        isMainPlayer = false;
                    }
                }else{
                    // Reached only from an empty seat in restricted mode with a human already
                    // present, so the seat is newly filled.
                    OfflineGameOptionsViewController.Instance.playerAmount++;
                }
                this.mainImg.sprite = this.PcPr;
                this.human = false;
                this.cpu = true;
                playerName.text = getText();
            }
        }
    }

    /// <summary>
    /// Stores the opened keyboard in the field that click checks, and copies its text into the name
    /// once done.
    /// </summary>
    private IEnumerator GetName(){
        keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.ASCIICapable);

        do {
            yield return null;
        } while (!keyboard.done);

        playerName.text = keyboard.text;
    }

    private string getText(){

        // Positions 0 to 5 map to localized bot names; any other position logs an error and
        // returns an empty string.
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
                Debug.LogError("WTF ARE WE DOING HERE!!");
                return string.Empty;
        }
    }
}
