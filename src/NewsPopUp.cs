/*
 * Shows a "what's new" pop-up when news JSON arrives through BugsBunnyManager's event, and stores
 * that JSON in PlayerPrefs so the menu button can replay it. The textContent and imageContent
 * fields choose the layout: text gives a banner with an optional image, and an image alone gives a
 * full pop-up. Images load through ImageDownloader, and its finish callback switches on the
 * panels, so a full pop-up appears only after its download ends. The popUpClosed flag stops late
 * callbacks from reopening panels after Close.
 */
using System.Collections.Generic;
using UnityEngine;
using DorvaVia;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NewsPopUp : Singleton<NewsPopUp> {

    public Image bannerImage;
    public Image fullImage;
    public Text Content;
    public GameObject BannerPopUp;
    public GameObject FullPopUp;
    public GameObject DarkBackGround;
    public GameObject UiLayout;
    public WhatsNewButton whatsNewButton;

    private bool popUpClosed;
    private const string TEXT_KEY = "textContent";
    private const string IMAGE_KEY = "imageContent";
    private const string SAVE_JSON_KEY = "WhatsNewJsonKey";
    private string baseUrl = "http://api.example/api/News/";

    void Awake()
    {
        // Subscribes in Awake, so news raised before this object wakes does not reach ShowNews.
        BugsBunnyManager.instance.OnWhatsNewRetrieveSuccess += ShowNews;
        SetWhatsNewButton(0);
    }

    void OnLevelWasLoaded(int level) {
        SetWhatsNewButton(level);
        
    }

    public void Close(){
        AudioManager.instance.PlaySfx("snd_back");
        
        BannerPopUp.SetActive(false);
        FullPopUp.SetActive(false);
        DarkBackGround.SetActive(false);
        UiLayout.SetActive(false);

        popUpClosed = true;
    }

    private void SetWhatsNewButton(int level) {
        // Only scene index 0 wires the button. A search runs only when no reference is held, and
        // the button is enabled only once some news JSON has been saved.
        if(level == 0) {
            if(whatsNewButton == null) {
                whatsNewButton = FindObjectOfType<WhatsNewButton>();
            }

            whatsNewButton.newsButton.onClick.AddListener(() => ShowSavedWhatsNew());
            whatsNewButton.SetInteractable(PlayerPrefs.HasKey(SAVE_JSON_KEY));
        }
    }

    private void PlayerIsUpdated(){
        Debug.LogError("Player is up to date");
    }
    
    private void ShowNews(JSONObject response){
        // Cleared so that fresh or replayed news can open the panels again after an earlier Close.
        popUpClosed = false;
        Dictionary<string, string> jsonDict = response.ToDictionary();
        
        // Saved before the layout is chosen, so ShowSavedWhatsNew replays the latest news even if
        // this display does not open.
        PlayerPrefs.SetString(SAVE_JSON_KEY, response.ToString());

        // Both keys with non-empty text give a banner; both with empty text give a full image; an
        // image alone gives a full image; text alone gives a banner without an image; with neither
        // key nothing opens, though the JSON is still saved.
        if(jsonDict.ContainsKey(IMAGE_KEY) && jsonDict.ContainsKey(TEXT_KEY)){
            if(!string.IsNullOrEmpty(jsonDict[TEXT_KEY])){
                BannerNewsAvailable(jsonDict[IMAGE_KEY], jsonDict[TEXT_KEY]);
            }
            else{
                FullNewsAvailable(jsonDict[IMAGE_KEY]);
            }
        }
        
        if(jsonDict.ContainsKey(IMAGE_KEY) && !jsonDict.ContainsKey(TEXT_KEY)){
            FullNewsAvailable(jsonDict[IMAGE_KEY]);
        }
        
        if(!jsonDict.ContainsKey(IMAGE_KEY) && jsonDict.ContainsKey(TEXT_KEY)){
            BannerNewsAvailable(null, jsonDict[TEXT_KEY]);
        }

        whatsNewButton.SetInteractable(PlayerPrefs.HasKey(SAVE_JSON_KEY));
    }

    private void ActivatePanels(bool isBanner) {
        if (!popUpClosed)
        {
            if (DarkBackGround != null) {
                DarkBackGround.SetActive(true);
            }
            
            UiLayout.SetActive(true);
            BannerPopUp.SetActive(isBanner);
            FullPopUp.SetActive(!isBanner);
        }        
    }

    private void BannerNewsAvailable(string ImageUrl, string ContentText) {

        if(!string.IsNullOrEmpty(ImageUrl)) {
            ImageDownloader.GetImageByUrl(ImageUrl, this.bannerImage, () => {
                ActivatePanels(true);
            }, false, string.Empty);
        }
            
        // The text is set at once and opens the banner without waiting for the image; when the
        // image finishes, ActivatePanels runs again.
        SetContentText(ContentText);
    }

    private void FullNewsAvailable(string ImageUrl){
        ImageDownloader.GetImageByUrl(ImageUrl, this.fullImage, () => {
            ActivatePanels(false);
        }, false, string.Empty);
    }

    private void SetContentText(string content){
        this.Content.text = content;
        if (!BannerPopUp.activeInHierarchy)
        {
            this.ActivatePanels(true);
        }
    }
    
    private void NewsNotAvailable(){
        Debug.LogError("News Fail");
    }

    public void ShowSavedWhatsNew() {
        if (PlayerPrefs.HasKey(SAVE_JSON_KEY)) {
            // Replay goes through ShowNews, so it saves the same JSON again and clears
            // popUpClosed.
            ShowNews(new JSONObject(PlayerPrefs.GetString(SAVE_JSON_KEY)));
        }
    }
}
