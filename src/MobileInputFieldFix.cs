/*
 * On touch, focuses the input field, opens the on-screen keyboard and, once typing is done, copies
 * the keyboard's text into the field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MobileInputFieldFix : MonoBehaviour
{
    public InputField inputfield;

    public void OnTouch()
    {
        EventSystem.current.SetSelectedGameObject(inputfield.gameObject, null);
        inputfield.OnPointerClick(new PointerEventData(EventSystem.current));

        StartCoroutine(GetText());
    }

    IEnumerator GetText(){
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(
            string.Empty, TouchScreenKeyboardType.Default);

        // Polls once per frame until the keyboard reports done. The field's text is replaced, not
        // appended to, because the keyboard opens empty.
        do {
            yield return null;
        } while (!keyboard.done);

        inputfield.text = keyboard.text;
    }
}
