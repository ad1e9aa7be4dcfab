/*
 * Holds the UI references for one native ad popup and reports closing through an event that
 * carries its placement. Close fires onNativeAdGuiCloseAction with placementEnum. The close button
 * triggers it while the object is enabled, and destroying the object triggers it too.
 */
using UnityEngine;
using UnityEngine.UI;

public class NativeAdGui : MonoBehaviour
{
    public delegate void OnNativeAdGuiCloseAction(PlacementsEnum placementEnum);

    public event OnNativeAdGuiCloseAction onNativeAdGuiCloseAction;

    public GameObject background;

    public Text title;

    public Text socialContext;

    public Image coverImage;

    public Image iconImage;

    public Text callToAction;

    public Button callToActionButton;

    public Button closeButton;

    [HideInInspector]
    public PlacementsEnum placementEnum;

    public AudienceNetwork.NativeAd nativeAd;

    void OnEnable()
    {
        closeButton.onClick.AddListener(Close);
    }

    void OnDisable()
    {
        // Each enable adds the listener again, so each disable takes it off.
        closeButton.onClick.RemoveListener(Close);
    }

    void OnDestroy()
    {
        // Reports a close even when the popup is destroyed without its button being pressed.
        Close();
    }

    protected void OnNativeAdGuiCloseActionInternalEvent(PlacementsEnum placementEnum)
    {
        // Fire event.
        if (onNativeAdGuiCloseAction != null)
        {
            onNativeAdGuiCloseAction(placementEnum);
        }
    }

    public void Close()
    {
        OnNativeAdGuiCloseActionInternalEvent(placementEnum);
    }
}
