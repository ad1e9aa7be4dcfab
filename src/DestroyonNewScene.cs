/*
 * Keeps the first instance alive across scene loads and destroys the whole GameObject of any later
 * copy.
 */
using UnityEngine;

public class DestroyonNewScene : MonoBehaviour
{


	public static DestroyonNewScene Instace;

	void Awake ()
	{
		if (Instace == null) {
			Instace = this;
			DontDestroyOnLoad (this.gameObject);
		} else {
			Destroy (this.gameObject);
		}
	}
}
