/*
 * Shows the application version, prefixed with "Ver.: ", in the Text on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionDisplay : MonoBehaviour {

    private void Start() {
        GetComponent<Text>().text = "Ver.: " + Application.version;
    }
}
