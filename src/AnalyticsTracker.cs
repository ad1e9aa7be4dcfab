using UnityEngine;
using UnityEngine.SceneManagement;

public class AnalyticsTracker : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Start runs once per component instance, so tracking begins when this object first
		// becomes active.
		GoogleAnalytics.StartTracking();
	}
}
