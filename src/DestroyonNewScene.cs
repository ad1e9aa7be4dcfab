using UnityEngine;

public class DestroyonNewScene : MonoBehaviour
{


	public static DestroyonNewScene Instace;

	void Awake ()
	{
		DestroyonNewScene ob = Instace;

		if (ob == null) {
			Instace = this;
			DontDestroyOnLoad (this.gameObject);
		} else {
			Destroy (this.gameObject);
		}
	}
}
