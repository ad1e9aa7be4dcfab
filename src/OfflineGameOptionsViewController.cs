using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OfflineGameOptionsViewController : MonoBehaviour
{
	// Reference of the players names for online struct
	public ArrayList playerNames;

	// Reference of the players types for online struct
	public ArrayList playerTypes;

	// Reference of the players colors for online struct
	public ArrayList playerColors;

	// Counter for the total amount of players
	public int playerAmount;

	// Reference of the Start Button
	public Button StartButton;

	// Holder for all the players created
	public OptionsPlayerCell[] players;

	// Counter for the Human Players
	public int humans;

	public int minPlayerQty = 2;

	// Defines if the restricted version is enabled (turning this into an unlockable function)
	public bool restricted;

	// Array of all the buttons with the restriction lock, this is for if it's the restricted version
	public Button[] restrictionButtons;

	// Reference to the Spinner Object
	public GameObject spinner;

	// Variables for Classic or Digital Turn :: {Classic | Digital}
	public TurnType turnType;
	// Variables for Rotation or Fixed
	public RotationType rotationType;

	// Is it the Attack Turn, only on Digital Turns :: {1 | 0}

	public bool IsAttackTurn;
	// Reference of the Turn Type Button: {Advanced | Classic}
	public Scrollbar classicMode;

	// Reference of the Rotation Type Button: {Rotative | Fixed}
	public Scrollbar rotationMode;

	public bool includeDestructionObjetives;
	public Toggle includeDestructionObjetivesToggle;

	//ToggleLabels
	public Text rotativeText;
	public Image rotativeImage;
	public Text fixedText;

	public Image fixedImage;

	public Text dividedText;
	public Image dividedImage;
	public Text fullText;
	public Image fullImage;

    public UpsellingController upsellingController;
	// Returns the instance of the Class
	public static OfflineGameOptionsViewController Instance
	{
		get
		{
			// Performs a scene search on every access and returns null when no instance is loaded,
			// so callers should cache the result rather than read it per frame.
			return FindObjectOfType(typeof(OfflineGameOptionsViewController)) as OfflineGameOptionsViewController;
		}
	}

	private void Awake()
	{
		// Saved slider and toggle values must be restored before the Change* calls below, which
		// derive turnType, rotationType and the destruction flag from those controls.
		CheckSavedMode();

		ChangeTurnType();
		ChangeRotationType();
		ChangeObjectiveDestructionMode();

		IsAttackTurn = false;

		playerNames = new ArrayList(3);

		playerTypes = new ArrayList(3);

		playerColors = new ArrayList(3);

        // Without premium the turn slider is locked and forced to 1, which ChangeTurnType maps to
        // the digital turn type; this overrides any saved value.
        classicMode.interactable = Premium.HasPremium();
        // This runs after ChangeTurnType above, so turnType still reflects the saved slider value
        // until ChangeTurnType is called again.
        if(!Premium.HasPremium()) {
            classicMode.value=1;
        }
        rotationMode.interactable = Premium.HasPremium();
        // The native ad is preloaded only when ads are in use and the "fnaOffline" key already
        // exists in PlayerPrefs.
        if (PublicityController.Instance.UseAds() && PlayerPrefs.HasKey("fnaOffline")){
            NativeAdManager.instance.Preload(PlacementsEnum.OFFLINE, "Offline Match Config", false, true);
        }
    }

	void Start()
	{
		if (!Premium.HasPremium())
		{
			// If premium is not active, enable the restriction
			restricted = true;

			// Setup the restricted feature, this means locking aestheticaly the buttons
			SetUpRestricted();
            
        }

		// Disabling the scrollbar components stops direct dragging; the values change only through
		// the click handlers below.
		rotationMode.enabled = false;
		classicMode.enabled = false;

		PreInitializeRoom();
	}

	// Update is called once per frame
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Back();
		}

		if (StartButton != null)
		{
			// Start requires at least minPlayerQty seated players and at least one human; this is
			// re-evaluated every frame.
			if (playerAmount >= minPlayerQty && humans > 0)
			{
				StartButton.interactable = true;
			}
			else
			{
				StartButton.interactable = false;
			}
		}
	}

	// Function to add a human player to the online
	public void addHuman()
	{
		humans++;
	}

	// Function to remove a human player from the online
	public void removeHuman()
	{
		humans--;
	}

	#region Navigation and Exit functions

	// Generic back function for closing down the windows and reloading previous scene
	public void Back()
	{
		AudioManager.instance.PlaySfx("snd_back");
		// The menu loads at once if the ad was already shown or there is no network; otherwise
		// loading waits for the ad close callback.
		if (NativeAdManager.instance.AdWasShow(PlacementsEnum.OFFLINE) || Application.internetReachability == NetworkReachability.NotReachable){
			LoadMenu(PlacementsEnum.OFFLINE);
		}
		else{
			// The handler is added once however often Back is pressed, and LoadMenu removes it;
			// LoadMenu ignores placements other than OFFLINE.
			NativeAdManager.instance.onNativeAdDidCloseAction-=LoadMenu;
			NativeAdManager.instance.onNativeAdDidCloseAction+=LoadMenu;
			NativeAdManager.instance.HoldPlayerShow(PlacementsEnum.OFFLINE,"Offline Match Config");
		}
		spinner.SetActive(true);
	}

    private void LoadMenu(PlacementsEnum placementEnum) {
        if (placementEnum.Equals(PlacementsEnum.OFFLINE)) {
            NativeAdManager.instance.onNativeAdDidCloseAction -= LoadMenu;
            SceneManager.LoadScene("Menu");
        }
    }




    // Function call to start the game, this is the only way to actually get in the game itself
    public void StartGame() {
        // When an ad is due, the map loads from the ad callback; if ShowVideo returns false no
        // callback is awaited and the map loads immediately.
        if (Widow.Ads.Ads.instance.ShouldShowAd) {
            bool watchingAd = Widow.Ads.Ads.instance.ShowVideo("BeforeGameVideo", null, (adFinished, adNetwork) => {
            LoadMap(PlacementsEnum.OFFLINE);
        });
            if (watchingAd) {
                //Watching the ad, do nothing
                Debug.Log("DoNothing");
            } else {
                LoadMap(PlacementsEnum.OFFLINE);
            }
        } else {
            LoadMap(PlacementsEnum.OFFLINE);
        }
    }

    private void LoadMap(PlacementsEnum placementEnum) {
        // Update enables the button again, so a second start refills the lists instead of
        // appending every player to them again.
        StartButton.interactable = false;
        playerNames.Clear();
        playerTypes.Clear();
        playerColors.Clear();

        // For each possible player, get his name, type and color
        foreach (OptionsPlayerCell player in players)
        {
            // Only cells marked as cpu or human are collected, so the three lists stay
            // index-aligned: entry i in each list describes the same player.
            if (player.cpu || player.human)
            {
                playerNames.Add(player.playerName.text);

                // If the player is human
                if (player.human)
                {
                    playerTypes.Add(PlayerType.HUMAN_PLAYER_TYPE);
                }
                // If the player is a computer
                else
                {
                    playerTypes.Add(PlayerType.CPU_PLAYER_TYPE);
                }

                // Save the position
                playerColors.Add(player.position);
            }
        }

        Hashtable data = new Hashtable();
        data.Add("Offline", true);
        data.Add("PlayerTypes", playerTypes);
        data.Add("PlayerNames", playerNames);
        data.Add("PlayerColors", playerColors);
        data.Add("TurnType", turnType);
        data.Add("IsAttackTurn", IsAttackTurn);
        data.Add("RotationType", rotationType);
        data.Add("IncludeDestructionObjetives", includeDestructionObjetives);
        // A minimum of exactly 2 players selects the strategic game type; any other value selects
        // the objective game type.
        if (minPlayerQty == 2)
            data.Add("GameType", GameType.STRATEGIC_GAME_TYPE);
        else
            data.Add("GameType", GameType.OBJECTIVE_GAME_TYPE);

        SaveMode();
        Data.Instance.SetOfflineAndStart(data);
    }
    #endregion

    #region Restricted and Un-Restricted methods

    // Functions to set up the restricted version
    private void SetUpRestricted()
    {
        foreach (Button RestrictionButton in restrictionButtons)
        {
            RestrictionButton.gameObject.SetActive(true);
        }
    }

    // Functions to set up the Un-restricted version
    public void SetUpUnrestricted()
    {
        foreach (Button RestrictionButton in restrictionButtons)
        {
            RestrictionButton.gameObject.SetActive(false);
        }
    }

    #endregion
    #region TurnType methods

    // Function to set the turn type
    public void SetTurnType(int turnType)
    {
        // Values at or beyond the number of TurnType members fall back to the digital turn type;
        // negative values are cast unchanged.
        this.turnType = (TurnType)(turnType >= Enum.GetValues(typeof(TurnType)).Length ? (int)TurnType.DIGITAL_TURN_TYPE : turnType);
    }
    #endregion

    #region RotationType methods

    public void OpenHelp()
    {
    }

    public void OpenLink(string url)
    {
        Application.OpenURL(url);
    }
    #endregion


    #region Card Theme Selector methods
    #region Turn Type


    // Change turn type : Classic - Advanced
    public void OnChangeTurnTypeClick()
    {
        if (classicMode.interactable)
        {
            // The slider is treated as binary: below 0.5 snaps to 1 and anything else snaps to 0,
            // so a stored midway value flips to the far side.
            if (classicMode.value < 0.5)
            {
                classicMode.value = 1.0f;
            }
            else
            {
                classicMode.value = 0.0f;
            }
            ChangeTurnType();
        }
        else if (!Premium.HasPremium()) {
            upsellingController.ShowUpselling();
        }
    }

    public void ChangeTurnType()
    {
        // Below 0.5 selects classic turns with the divided visual; 0.5 or above selects digital
        // turns with the full visual.
        if (classicMode.value < 0.5)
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
    #endregion


    #region Rotation Type
    public void OnChangeRotationTypeClick()
    {
        if (rotationMode.interactable)
        {
            if (rotationMode.value < 0.5)
            {
                rotationMode.value = 1.0f;
            }
            else
            {
                rotationMode.value = 0.0f;
            }
            ChangeRotationType();
        }
        else if (!Premium.HasPremium()) {
            upsellingController.ShowUpselling();
		}
	}

	public void ChangeRotationType()
	{
		// Below 0.5 selects classic rotation; 0.5 or above selects no rotation.
		if (rotationMode.value < 0.5)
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

	#endregion
	#endregion

	public void ChangeObjectiveDestructionMode()
	{
		includeDestructionObjetives = includeDestructionObjetivesToggle.isOn;
	}

	#region SharedPrefersHandler
	/// <summary>
	/// Raw slider values are stored rather than the enum values, so the mapping in ChangeTurnType
	/// and ChangeRotationType must stay the same for saved settings to read back correctly.
	/// </summary>
	public void SaveMode()
	{
		PlayerPrefs.SetFloat("TurnTypeKey", classicMode.value);
		PlayerPrefs.SetFloat("rotationTypeKey", rotationMode.value);
		PlayerPrefs.SetInt("destructionObjectivesKey", (includeDestructionObjetivesToggle.isOn) ? 1 : 0);
	}

	public void CheckSavedMode()
	{
		if (PlayerPrefs.HasKey("TurnTypeKey"))
		{
			classicMode.value = PlayerPrefs.GetFloat("TurnTypeKey");
		}
		if (PlayerPrefs.HasKey("rotationTypeKey"))
		{
			rotationMode.value = PlayerPrefs.GetFloat("rotationTypeKey");
		}
		if (PlayerPrefs.HasKey("destructionObjectivesKey"))
		{
			includeDestructionObjetivesToggle.isOn = (PlayerPrefs.GetInt("destructionObjectivesKey") == 1);
		}
	}
	#endregion

	#region PlayersHandler
	/// <summary>
	/// The pre initialize room.
	/// </summary>
	private void PreInitializeRoom()
	{
		// With a saved name the first seat is initialized; otherwise it is activated by clicking
		// it.
		if (PlayerPrefs.HasKey("PlayerName"))
		{
			players[0].Init();
		}
		else
		{
			players[0].click();
		}

		// Seat 1 is clicked once for everyone, and premium users get a second click on the same
		// seat, which advances its state again.
		players[1].click();

		if (Premium.HasPremium())
		{
			players[1].click();
		}
	}
	#endregion

	#region Selector Visuals
	public void SwitchToRotative()
	{
		Color activeColor = new Color(0.95686275f, 0.8627451f, 0.72156864f, 1);

		Color inativeColor = new Color(0.49803922f, 0.4509804f, 0.4f, 1);

		rotativeText.color = activeColor;
		rotativeImage.color = activeColor;
		fixedText.color = inativeColor;
		fixedImage.color = inativeColor;
	}
	public void SwitchToFixed()
	{
		Color activeColor = new Color(0.95686275f, 0.8627451f, 0.72156864f, 1);
		Color inativeColor = new Color(0.49803922f, 0.4509804f, 0.4f, 1);

		rotativeText.color = inativeColor;
		rotativeImage.color = inativeColor;
		fixedText.color = activeColor;
		fixedImage.color = activeColor;
	}
	public void SwitchToDivided()
	{
		Color activeColor = new Color(0.95686275f, 0.8627451f, 0.72156864f, 1);
		Color inativeColor = new Color(0.49803922f, 0.4509804f, 0.4f, 1);

		dividedText.color = activeColor;
		dividedImage.color = activeColor;
		fullText.color = inativeColor;
		fullImage.color = inativeColor;
	}
	public void SwitchToFull()
	{
		Color activeColor = new Color(0.95686275f, 0.8627451f, 0.72156864f, 1);
		Color inativeColor = new Color(0.49803922f, 0.4509804f, 0.4f, 1);

		dividedText.color = inativeColor;
		dividedImage.color = inativeColor;
		fullText.color = activeColor;
		fullImage.color = activeColor;
	}
	#endregion
}
