using UnityEngine;

public class DestroyonNewScene : MonoBehaviour
{


	public static DestroyonNewScene Instace;

	void Awake ()
	{
		DestroyonNewScene ob = FindObjectOfType<DestroyonNewScene> ();

		if (ob == null) {
			Instace = ob;
			DontDestroyOnLoad (this.gameObject);
		} else {
			Destroy (this.gameObject);
		}
	}
}
