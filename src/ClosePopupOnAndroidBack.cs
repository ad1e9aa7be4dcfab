/*
 * When Escape is pressed (Unity also reports the Android back key as Escape), this sends a
 * synthetic pointer click to this object, so its click handlers run as if the object were tapped.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class ClosePopupOnAndroidBack : MonoBehaviour
{
    Button backgroundButton;

    private void Start()
    {
        backgroundButton = GetComponent<Button>();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Close!");

            PointerEventData pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerClickHandler);
        }
    }
}
