using UnityEngine;

/// <summary>
/// Base of the components there is only one of, reached as `Singleton&lt;T&gt;.instance` (or
/// `T.instance`): the scene's object is used when it has one, else a new object carrying T is
/// made; either way it is kept across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(T)) as T;
				if (_instance == null) {
					GameObject singleton = new GameObject("(singleton) " + typeof(T).Name);
					_instance = singleton.AddComponent<T>();
					Debug.Log("An instance of " + typeof(T).Name + " was created with DontDestroyOnLoad.");
				}
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
}
