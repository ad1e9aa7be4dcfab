/*
 * Keeps two parallel sets of turn-phase panels, an old and a new layout, for reinforcing,
 * attacking and regrouping, and switches the game between them. Awake picks a set from a stored
 * preference. Each switch method points GameViewController's shared UI references at the chosen
 * set, copies the current visible state across from the other set, and then hides the other set.
 * Each switch ends by moving and resizing the main camera for that layout and asking PinchZoom to
 * reset its bounds.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Events;

public class GUIController : MonoBehaviour {

    /// <summary>
    /// Old reinforcement panel widgets. SwitchOldToNew reads only the first entry of
    /// incorporacionOldImages for its color, so that array must be non-empty whenever the new
    /// images array has elements.
    /// </summary>
    [Header("Incorporacion Old GUI")]
    public GameObject incorporacionOld;
    public Text AddToCountryOld;
    public Button PlusOld;
    public Button MinusOld;
    public Text AvailableUnitsOld;
    public GameObject okButtonOld;
    public Image[] incorporacionOldImages;

    /// <summary>
    /// New reinforcement panel widgets. Each field pairs with the old field of the same role, and
    /// the switch methods copy between the two sets field by field.
    /// </summary>
    [Header("Incorporacion New GUI")]
    public GameObject incorporacionNew;
    public Text AddToCountryNew;
    public Button PlusNew;
    public Button MinusNew;
    public Text AvailableUnitsNew;
    public GameObject okButtonNew;
    public Image[] incorporacionNewImages;

    /// <summary>
    /// Old attack panel widgets. The color arrays are read only at index 0 when copying to the new
    /// set.
    /// </summary>
    [Header("Ataque Old GUI")]
    public GameObject ataqueOld;
    public Text AttackFromCountryOld;
    public Text AttackFromCountryTroopsOld;
    public Image[] AttackFromCountryColorImgsOld;
    public GameObject AttackToCountryGOOld;
    public Text AttackToCountryOld;
    public Text AttackToCountryTroopsOld;
    public Image AttackToCountryRingOld;
    public Image[] AttackToCountryColorImgsOld;
    public Button attackButtonOld;

    [Header("Ataque New GUI")]
    public GameObject ataqueNew;
    public Text AttackFromCountryNew;
    public Text AttackFromCountryTroopsNew;
    public Image[] AttackFromCountryColorImgsNew;
    public GameObject AttackToCountryGONew;
    public Text AttackToCountryNew;
    public Text AttackToCountryTroopsNew;
    public Image AttackToCountryRingNew;
    public Image[] AttackToCountryColorImgsNew;
    public Button attackButtonNew;

    /// <summary>
    /// Old regroup panel widgets. RegroupToCountryGOOld is also deactivated directly by
    /// SwitchOldToNew, not only through its parent panel.
    /// </summary>
    [Header("Reagrupe Old GUI")]
    public GameObject reagrupeOld;
    public Text RegroupAvailableUnitsOld;
    public Button RegroupPlusOld;
    public Button RegroupMinusOld;
    public GameObject RegroupOkOld;
    public Text RegroupToCountryOld;
    public Text RegroupToCountryTroopsOld;
    public Image[] RegroupToCountryColorImgsOld;
    public GameObject RegroupToCountryGOOld;

    [Header("Reagrupe New GUI")]
    public GameObject reagrupeNew;
    public Text RegroupAvailableUnitsNew;
    public Button RegroupPlusNew;
    public Button RegroupMinusNew;
    public GameObject RegroupOkNew;
    public Text RegroupToCountryNew;
    public Text RegroupToCountryTroopsNew;
    public Image[] RegroupToCountryColorImgsNew;
    public GameObject RegroupToCountryGONew;

    /// <summary>
    /// Searches the scene on every access instead of caching the result. FindObjectOfType returns
    /// null when no active GUIController exists.
    /// </summary>
    public static GUIController Instance
    {
        get
        {
            return FindObjectOfType(typeof(GUIController)) as GUIController;
        }
    }

    /// <summary>
    /// A stored value of 1 selects the old layout. Any other value selects the new one, including
    /// the 0 returned when the key was never saved. The toggle is set before switching so that it
    /// matches the chosen layout. GameViewController.Instance must already exist here, because both
    /// switch methods write into it.
    /// </summary>
    void Awake()
    {  
        if (PlayerPrefs.GetInt("showOldGUI") == 1)
        {
            GameViewController.Instance.showNewGUIToggle.isOn = false;
            SwitchNewToOld();
        }
        else
        {
            GameViewController.Instance.showNewGUIToggle.isOn = true;
            SwitchOldToNew();
        }
    }

    /// <summary>
    /// Works in three blocks: reinforcement, attack and regroup. Each block follows the same order:
    /// repoint GameViewController's references at the new widgets, copy state from the old widgets,
    /// then deactivate the old ones. The old widgets must be read before they are turned off.
    /// Otherwise their activeInHierarchy would read false and the new panel would be copied as
    /// hidden.
    /// </summary>
    public void SwitchOldToNew()
    {
        GameViewController.Instance.incorporacion = incorporacionNew;
        GameViewController.Instance.AddToCountry = AddToCountryNew;
        GameViewController.Instance.Plus = PlusNew;
        GameViewController.Instance.Minus = MinusNew;
        GameViewController.Instance.AvailableUnits = AvailableUnitsNew;
        GameViewController.Instance.okButton = okButtonNew;
        GameViewController.Instance.currentPlayerAddTroopImages = incorporacionNewImages;

        // activeInHierarchy is copied rather than activeSelf. A widget whose own flag is on but
        // whose parent is off is therefore set inactive on the new side.
        incorporacionNew.SetActive(incorporacionOld.activeInHierarchy);
        AddToCountryNew.text = AddToCountryOld.text;
        PlusNew.interactable = PlusOld.IsInteractable();
        MinusNew.interactable = MinusOld.IsInteractable();
        AvailableUnitsNew.text = AvailableUnitsOld.text;
        okButtonNew.SetActive(okButtonOld.activeInHierarchy);
        // Every new image takes the color of the first old image only. An empty old array throws
        // here when the new array has elements.
        foreach (Image image in incorporacionNewImages)
        {
            image.color = incorporacionOldImages[0].color;
        }
        incorporacionOld.SetActive(false);

        GameViewController.Instance.ataque = ataqueNew;
        GameViewController.Instance.AttackFromCountry = AttackFromCountryNew;
        GameViewController.Instance.AttackFromCountryTroops = AttackFromCountryTroopsNew;
        GameViewController.Instance.AttackFromCountryColorImgs = AttackFromCountryColorImgsNew;
        GameViewController.Instance.AttackToCountryGO = AttackToCountryGONew;
        GameViewController.Instance.AttackToCountry = AttackToCountryNew;
        GameViewController.Instance.AttackToCountryTroops = AttackToCountryTroopsNew;
        GameViewController.Instance.AttackToCountryRing = AttackToCountryRingNew;
        GameViewController.Instance.AttackToCountryColorImgs = AttackToCountryColorImgsNew;
        GameViewController.Instance.attackButton = attackButtonNew;

        // Same read-then-hide order as the reinforcement block. The attack panel's active state is
        // copied before ataqueOld is turned off at the end of the block.
        ataqueNew.SetActive(ataqueOld.activeInHierarchy);
        AttackFromCountryNew.text = AttackFromCountryOld.text;
        AttackFromCountryTroopsNew.text = AttackFromCountryTroopsOld.text;
        foreach (Image image in AttackFromCountryColorImgsNew)
        {
            image.color = AttackFromCountryColorImgsOld[0].color;
        }
        AttackToCountryGONew.SetActive(AttackToCountryGOOld.activeInHierarchy);
        AttackToCountryNew.text = AttackToCountryOld.text;
        AttackToCountryTroopsNew.text = AttackToCountryTroopsOld.text;
        // The destination country name's text color is carried over as well as its text.
        AttackToCountryNew.color = AttackToCountryOld.color;
        
        foreach (Image image in AttackToCountryColorImgsNew)
        {
            image.color = AttackToCountryColorImgsOld[0].color;
        }
        // The attack button is shown or hidden through its GameObject, so only its visibility is
        // copied, not its interactable flag.
        attackButtonNew.gameObject.SetActive(attackButtonOld.gameObject.activeInHierarchy);
        ataqueOld.SetActive(false);

        GameViewController.Instance.reagrupe = reagrupeNew;
        GameViewController.Instance.RegroupAvailableUnits = RegroupAvailableUnitsNew;
        GameViewController.Instance.RegroupPlus = RegroupPlusNew;
        GameViewController.Instance.RegroupMinus = RegroupMinusNew;
        GameViewController.Instance.RegroupOk = RegroupOkNew;
        GameViewController.Instance.RegroupToCountry = RegroupToCountryNew;
        GameViewController.Instance.RegroupToCountryTroops = RegroupToCountryTroopsNew;
        GameViewController.Instance.RegroupToCountryColorImgs = RegroupToCountryColorImgsNew;
        GameViewController.Instance.RegroupToCountryGO = RegroupToCountryGONew;

        // The regroup block copies button interactability and the Ok object's visibility, in the
        // same way as the reinforcement block.
        reagrupeNew.SetActive(reagrupeOld.activeInHierarchy);
        RegroupAvailableUnitsNew.text = RegroupAvailableUnitsOld.text;
        RegroupPlusNew.interactable = RegroupPlusOld.IsInteractable();
        RegroupMinusNew.interactable = RegroupMinusOld.IsInteractable();
        RegroupOkNew.SetActive(RegroupOkOld.activeInHierarchy);
        RegroupToCountryNew.text = RegroupToCountryOld.text;
        RegroupToCountryTroopsNew.text = RegroupToCountryTroopsOld.text;
        foreach (Image image in RegroupToCountryColorImgsNew)
        {
            image.color = RegroupToCountryColorImgsOld[0].color;
        }
        RegroupToCountryGONew.SetActive(RegroupToCountryGOOld.activeInHierarchy);
        // The old destination object is switched off directly as well as through reagrupeOld. Its
        // own active flag therefore stays off if the old panel is reactivated later.
        RegroupToCountryGOOld.SetActive(false);
        reagrupeOld.SetActive(false);

        // Only x and y change; z is kept so the camera stays at its depth. This layout centers the
        // view at (0, 1.6) with an orthographic half-height of 10.5 units.
        Camera.main.transform.position = new Vector3(0, 1.6f, Camera.main.transform.position.z);
        Camera.main.orthographicSize = 10.5f;
        // Called after the position and size change, so PinchZoom works from the new camera
        // values. The main camera must carry a PinchZoom component, or this line throws.
        Camera.main.gameObject.GetComponent<PinchZoom>().setMaxCameraBounds();
    }

    /// <summary>
    /// Mirror of SwitchOldToNew with the roles reversed. References go to the old widgets, state is
    /// copied from the new ones, and then the new widgets are hidden. The block order and the
    /// read-before-deactivate rule are the same.
    /// </summary>
    public void SwitchNewToOld()
    {
        GameViewController.Instance.incorporacion = incorporacionOld;
        GameViewController.Instance.AddToCountry = AddToCountryOld;
        GameViewController.Instance.Plus = PlusOld;
        GameViewController.Instance.Minus = MinusOld;
        GameViewController.Instance.AvailableUnits = AvailableUnitsOld;
        GameViewController.Instance.okButton = okButtonOld;
        GameViewController.Instance.currentPlayerAddTroopImages = incorporacionOldImages;

        incorporacionOld.SetActive(incorporacionNew.activeInHierarchy);
        AddToCountryOld.text = AddToCountryNew.text;
        PlusOld.interactable = PlusNew.IsInteractable();
        MinusOld.interactable = MinusNew.IsInteractable();
        AvailableUnitsOld.text = AvailableUnitsNew.text;
        okButtonOld.SetActive(okButtonNew.activeInHierarchy);
        foreach (Image image in incorporacionOldImages)
        {
            // The first new image's color is applied to every old image, so incorporacionNewImages
            // must be non-empty when the old array has elements.
            image.color = incorporacionNewImages[0].color;
        }
        incorporacionNew.SetActive(false);

        GameViewController.Instance.ataque = ataqueOld;
        GameViewController.Instance.AttackFromCountry = AttackFromCountryOld;
        GameViewController.Instance.AttackFromCountryTroops = AttackFromCountryTroopsOld;
        GameViewController.Instance.AttackFromCountryColorImgs = AttackFromCountryColorImgsOld;
        GameViewController.Instance.AttackToCountryGO = AttackToCountryGOOld;
        GameViewController.Instance.AttackToCountry = AttackToCountryOld;
        GameViewController.Instance.AttackToCountryTroops = AttackToCountryTroopsOld;
        GameViewController.Instance.AttackToCountryRing = AttackToCountryRingOld;
        GameViewController.Instance.AttackToCountryColorImgs = AttackToCountryColorImgsOld;
        GameViewController.Instance.attackButton = attackButtonOld;

        // As in the other direction, ataqueNew is read here and only deactivated after all attack
        // widgets have been copied.
        ataqueOld.SetActive(ataqueNew.activeInHierarchy);
        AttackFromCountryOld.text = AttackFromCountryNew.text;
        AttackFromCountryTroopsOld.text = AttackFromCountryTroopsNew.text;
        foreach (Image image in AttackFromCountryColorImgsOld)
        {
            image.color = AttackFromCountryColorImgsNew[0].color;
        }
        AttackToCountryGOOld.SetActive(AttackToCountryGONew.activeInHierarchy);
        AttackToCountryOld.text = AttackToCountryNew.text;
        AttackToCountryTroopsOld.text = AttackToCountryTroopsNew.text;
        AttackToCountryOld.color = AttackToCountryNew.color;
        foreach (Image image in AttackToCountryColorImgsOld)
        {
            image.color = AttackToCountryColorImgsNew[0].color;
        }
        attackButtonOld.gameObject.SetActive(attackButtonNew.gameObject.activeInHierarchy);
        ataqueNew.SetActive(false);

        GameViewController.Instance.reagrupe = reagrupeOld;
        GameViewController.Instance.RegroupAvailableUnits = RegroupAvailableUnitsOld;
        GameViewController.Instance.RegroupPlus = RegroupPlusOld;
        GameViewController.Instance.RegroupMinus = RegroupMinusOld;
        GameViewController.Instance.RegroupOk = RegroupOkOld;
        GameViewController.Instance.RegroupToCountry = RegroupToCountryOld;
        GameViewController.Instance.RegroupToCountryTroops = RegroupToCountryTroopsOld;
        GameViewController.Instance.RegroupToCountryColorImgs = RegroupToCountryColorImgsOld;
        GameViewController.Instance.RegroupToCountryGO = RegroupToCountryGOOld;


        reagrupeOld.SetActive(reagrupeNew.activeInHierarchy);
        RegroupAvailableUnitsOld.text = RegroupAvailableUnitsNew.text;
        RegroupPlusOld.interactable = RegroupPlusNew.IsInteractable();
        RegroupMinusOld.interactable = RegroupMinusNew.IsInteractable();
        RegroupOkOld.SetActive(RegroupOkNew.activeInHierarchy);
        RegroupToCountryOld.text = RegroupToCountryNew.text;
        RegroupToCountryTroopsOld.text = RegroupToCountryTroopsNew.text;
        foreach (Image image in RegroupToCountryColorImgsOld)
        {
            image.color = RegroupToCountryColorImgsNew[0].color;
        }
        RegroupToCountryGOOld.SetActive(RegroupToCountryGONew.activeInHierarchy);
        // Matches the separate deactivation of the old destination object in SwitchOldToNew.
        RegroupToCountryGONew.SetActive(false);
        reagrupeNew.SetActive(false);

        // The old layout uses a larger view, with a half-height of 12 units centered at (0.08,
        // 0.27), before PinchZoom resets its bounds.
        Camera.main.transform.position = new Vector3(0.08f, 0.27f, Camera.main.transform.position.z);
        Camera.main.orthographicSize = 12f;
        Camera.main.gameObject.GetComponent<PinchZoom>().setMaxCameraBounds();
    }
}
