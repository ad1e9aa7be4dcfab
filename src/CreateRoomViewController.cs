/*
 * Runs the room-creation panel for online matches, covering game type, turn type, rotation and
 * destruction objectives, and lets the player create the lobby, leave it and start the match. Turn
 * and rotation live in two scrollbars read as binary switches at 0.5, which ChangeTurnType and
 * ChangeRotationType turn into enum values and highlight colours. Next saves the choices to
 * PlayerPrefs and Show restores them. Each server request is a Hashtable with a Command entry
 * passed to Online.Send. Players without premium see the upselling screen instead of the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CreateRoomViewController : MonoBehaviour
{

    public OnlineUpsellingController onlineUpsellingController;

    public Button prevBtn;
    public Button nextBtn;

    public GameObject createRoomPanel;
    public GameObject chooseGamemode;
    public GameObject finalBoard;
    public GameObject RoomCreated;

    public LobbyRoom singleRoom;

    public Sprite Pc;
    public Sprite PcPr;
    public Sprite join;
    public Sprite joinPr;
    public Sprite closed;
    public Sprite closedPr;
    public Sprite PlusIcon;
    public Sprite SwordsIcon;

    public Button beginButton;
    public GameObject spinner;

    public int blockedUsers;
    public Text title;
    public GameType gameType;
    public TurnType turnType;
    public RotationType rotationType;
    public bool includeDestructionObjetives;
    public Toggle includeDestructionObjetivesToggle;
    public Text includeDestructionObjetivesToggleText;
    public Image includeDestructionObjetivesToggleMark;
    public Scrollbar turnScrollBar;
    public Scrollbar rotationScrollBar;

    public GameObject lobbyRooms;

    public Text rotativeText;
    public Image rotativeImage; 
    public Text fixedText;
    public Image fixedImage;

    public Text dividedText; 
    public Image dividedImage;
    public Text fullText; 
    public Image fullImage;

    public static CreateRoomViewController Instance
    {
        get
        {
            return FindObjectOfType(typeof(CreateRoomViewController)) as CreateRoomViewController;
        }
    }

    /// <summary>
    /// Restores the saved choices, then re-derives turn, rotation and destruction settings so the
    /// fields match the controls even when nothing was saved. The scrollbars are disabled so that
    /// only the click handlers change their values.
    /// </summary>
    public void Show()
    {
        AudioManager.instance.PlaySfx( "snd_button" );
        if (Premium.HasPremium())
        {
            createRoomPanel.SetActive(true);
            lobbyRooms.SetActive(false);
        }
        else
        {
            onlineUpsellingController.ShowUpselling();
        }

        CheckSavedMode();

        ChangeTurnType();
        ChangeRotationType();
        ChangeObjectiveDestructionMode();

        turnScrollBar.enabled = false;
        rotationScrollBar.enabled = false;
    }

    public void SwitchToRotative()
    {
        // All four Switch methods use these two colours: light marks the selected option and dark
        // marks the other.
        Color lightColor = new Color32(244, 220, 184, 255);
        Color darkColor = new Color32(127, 115, 102, 255);
        rotativeText.color = lightColor;
        rotativeImage.color = lightColor;
        fixedText.color = darkColor;
        fixedImage.color = darkColor;
    }

    public void SwitchToFixed()
    {
        Color lightColor = new Color32(244, 220, 184, 255);
        Color darkColor = new Color32(127, 115, 102, 255);
        rotativeText.color = darkColor;
        rotativeImage.color = darkColor;
        fixedText.color = lightColor;
        fixedImage.color = lightColor;
    }

    public void SwitchToDivided()
    {
        Color lightColor = new Color32(244, 220, 184, 255);
        Color darkColor = new Color32(127, 115, 102, 255);
        dividedText.color = lightColor;
        dividedImage.color = lightColor;
        fullText.color = darkColor;
        fullImage.color = darkColor;
    }

    public void SwitchToFull()
    {
        Color lightColor = new Color32(244, 220, 184, 255);
        Color darkColor = new Color32(127, 115, 102, 255);
        dividedText.color = darkColor;
        dividedImage.color = darkColor;
        fullText.color = lightColor;
        fullImage.color = lightColor;
    }

    /// <summary>
    /// There are three outcomes. Without premium, the player is sent to the no-man's-land room. A
    /// premium owner abandons the created room the same way, and the panel resets to the mode
    /// choice. A premium guest just returns to the room list.
    /// </summary>
    public void Previous(bool isLocalOwner)
    {
        AudioManager.instance.PlaySfx( "snd_back" );
        Hashtable htable;
        if (!Premium.HasPremium())
        {
            OnlineGameOptionsViewController.Instance.leavingAutomatchLobby = true;
            htable = new Hashtable();
            {
                htable.Add("Command", "JoinRoom");
                htable.Add("RoomId", Online.NO_MANS_LAND_ID);
            }
            Online.Send(htable);
        }
        else
        {
            if(isLocalOwner)
            {
                OnlineGameOptionsViewController onlineGameOptionsVC = OnlineGameOptionsViewController.Instance;
                onlineGameOptionsVC.waitingForLobbyCreation = false;
                onlineGameOptionsVC.waitingForMainLobby = false;

                //Abandon the created room
                htable = new Hashtable();
                {
                    htable.Add("Command", "JoinRoom");
                    htable.Add("RoomId", Online.NO_MANS_LAND_ID);
                }
                Online.Send(htable);

                /*Actualizo UI*/
                title.text = Localization.Instance.Localize("GameMode");
                lobbyRooms.SetActive(false);
                chooseGamemode.SetActive(true);
                finalBoard.SetActive(false);
                createRoomPanel.SetActive(true);
                RoomCreated.SetActive(false);
                nextBtn.gameObject.SetActive(true);
                prevBtn.gameObject.SetActive(true);
            }
            else
            {
                createRoomPanel.SetActive(false);
                lobbyRooms.SetActive(true);
                OnlineGameOptionsViewController.Instance.ShowCreateRoomButtons();
            }
        }
    }

    public void Next()
    {
        AudioManager.instance.PlaySfx( "snd_button" );
        // The navigation buttons stay hidden after the request; Previous shows them again for the
        // owner.
        nextBtn.gameObject.SetActive(false);
        prevBtn.gameObject.SetActive(false);
        title.text = Localization.Instance.Localize("Loading");
        

        // Creates six slots, all marked open; the creator takes slot 0 through the Data entry
        // below.
        Hashtable[] slots = new Hashtable[6];
        for (int i = 0; i < 6; ++i)
        {
            slots[i] = new Hashtable()
            {
                {"SlotState", (int)SlotState.OPEN}
            };
        }

        // IsAttackTurn goes out as the string "false", while IncludeDestructionObjetives goes out
        // as a bool, so the two flags are sent with different types.
        Hashtable htable = new Hashtable ()
        {
            {"Command", "CreateMatchLobby"},
            {"GameType", (int)gameType},
            {"TurnType", (int)turnType},
            {"RotationType", (int)rotationType},
            {"IsAttackTurn", "false"},
            {"IncludeDestructionObjetives", includeDestructionObjetives},
            {"Slots", slots},
            {"Data", new Hashtable()
                {
                    {"Slot", 0},
                    {"Username", PlayerPrefs.GetString("PlayerName")},
                    {"UserId", PlayerPrefs.GetString("PlayerID")}
                    
                }
            }
        };
        chooseGamemode.SetActive(false);
        finalBoard.SetActive(true);
        Online.Send (htable);

        // Marks the options controller as waiting for the lobby that was just requested.
        OnlineGameOptionsViewController.Instance.waitingForLobbyCreation = true;
        OnlineGameOptionsViewController.Instance.ShowRoomOwnerButtons();

        // Choices are saved only here, so they persist only once a room has actually been
        // requested.
        SaveMode();
    }

    public void UpdateMatchState(Hashtable data, int occupied)
    {
        if (beginButton != null)
        {
            // Objective games need at least 4 occupied slots and other types need 2; for example,
            // 3 players in an objective game keep Begin disabled.
            int limit = int.Parse(data["GameType"].ToString()) == (int)GameType.OBJECTIVE_GAME_TYPE ? 4 : 2;
            if (occupied >= limit)
            {
                beginButton.interactable = true;
            }
            else
            {
                beginButton.interactable = false;
            }
        }
    }

    public void Begin()
    {
        AudioManager.instance.ForcePlaySfx( "snd_Purchase" );
        // Nothing in this class hides the spinner again.
        spinner.SetActive(true);
        //send the start match order
        Hashtable htable = new Hashtable()
        {
            {"Command", "StartMatch"}
        };
        Online.Send(htable);
    }

	public void MatchCreated(){
		createRoomPanel.SetActive(false);
	}

    public void OnChangeTurnTypeClick()
    {
        Debug.LogError("TurnType");
        // Flips the scrollbar between its two ends, 0 and 1.
        if (turnScrollBar.value < 0.5f)
            turnScrollBar.value = 1;
        else
            turnScrollBar.value = 0;
    }

    public void ChangeTurnType()
    {
        // A value below 0.5 means the classic turn type, shown as Divided; otherwise it is the
        // digital type, shown as Full.
        if (turnScrollBar.value < 0.5f)
        {
            turnType = TurnType.CLASSIC_TURN_TYPE;
            SwitchToDivided();
        }
        else
        {
            turnType = TurnType.DIGITAL_TURN_TYPE;
            SwitchToFull();
        }
    }

    public void OnChangeRotationTypeClick()
    {
        Debug.LogError("RotationType");
        if (rotationScrollBar.value < 0.5f)
            rotationScrollBar.value = 1;
        else
            rotationScrollBar.value = 0;
    }

    public void ChangeRotationType()
    {
        // A value below 0.5 means classic rotation, shown as Rotative; otherwise there is no
        // rotation, shown as Fixed.
        if (rotationScrollBar.value < 0.5f)
        {
            rotationType = RotationType.CLASSIC_ROTATION_TYPE;
            SwitchToRotative();
        }
        else
        {
            rotationType = RotationType.NO_ROTATION_TYPE;
            SwitchToFixed();
        }
    }

    public void ChangeObjectiveDestructionMode()
    {
        includeDestructionObjetives = includeDestructionObjetivesToggle.isOn;
    }

    /// <summary>
    /// Only dims the destruction toggle; ChangeObjectiveDestructionMode still reads its isOn state
    /// in this mode.
    /// </summary>
    public void SetWorldDomination()
    {
        Color darkColor = new Color32(127, 115, 102, 255);
        includeDestructionObjetivesToggleText.color = darkColor;
        includeDestructionObjetivesToggleMark.color = darkColor;

        gameType = GameType.STRATEGIC_GAME_TYPE;
    }

    public void SetSecretObjetives()
    {
        Color lightColor = new Color32(244, 220, 184, 255);
        includeDestructionObjetivesToggleText.color = lightColor;
        includeDestructionObjetivesToggleMark.color = lightColor;

        gameType = GameType.OBJECTIVE_GAME_TYPE;
    }

    public void SaveMode()
    {
        // The turn value is stored directly (scrollbar 0 gives 0), while the rotation value is
        // stored inverted (scrollbar 0 gives 1).
        PlayerPrefs.SetInt("TurnTypeKey", turnScrollBar.value < 0.5 ? 0 : 1);
        PlayerPrefs.SetInt("rotationTypeKey", rotationScrollBar.value < 0.5 ? 1 : 0 );
        PlayerPrefs.SetInt("destructionObjectivesKey", includeDestructionObjetivesToggle.isOn ? 1 : 0);
    }

    public void CheckSavedMode()
    {
        if (PlayerPrefs.HasKey("TurnTypeKey"))
        {
            turnScrollBar.value = PlayerPrefs.GetInt("TurnTypeKey") == 1 ? 1 : 0;
            ChangeTurnType();
        }
        if(PlayerPrefs.HasKey("rotationTypeKey"))
        {
			// Undoes the inverted rotation encoding: a stored 1 puts the scrollbar at 0, which
			// ChangeRotationType reads as classic rotation.
			rotationScrollBar.value = PlayerPrefs.GetInt("rotationTypeKey") == 1 ? 0 : 1;
            ChangeRotationType();
        }
        if(PlayerPrefs.HasKey("destructionObjectivesKey"))
        {
			// Only the toggle is restored here; includeDestructionObjetives is set when
			// ChangeObjectiveDestructionMode runs, which Show calls after this.
			includeDestructionObjetivesToggle.isOn = PlayerPrefs.GetInt("destructionObjectivesKey") == 1;
        }
    }
}
