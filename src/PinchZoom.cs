using UnityEngine;

/// <summary>
/// On the map camera: keeps the camera's zoom and position inside the bounds of the full view,
/// and moves it between the view with the top banner shown (small) and hidden (big).
/// </summary>
public class PinchZoom : MonoBehaviour
{
	public float minOrthographicSize = 4f;
	// How far the view moves down when the top banner is shown, so the map is not covered.
	public float bannerOffset = 1f;

	private Camera cameraToZoom;
	private float maxOrthographicSize;
	private Vector3 maxBoundsCenter;

	void Awake() {
		cameraToZoom = GetComponent<Camera>();
		setMaxCameraBounds();
	}

	/// <summary>
	/// Takes the camera's current size and position as the widest view, the bounds every later
	/// zoom is held to.
	/// </summary>
	public void setMaxCameraBounds() {
		if (cameraToZoom == null) {
			cameraToZoom = GetComponent<Camera>();
			if (cameraToZoom == null) {
				return;
			}
		}
		maxOrthographicSize = cameraToZoom.orthographicSize;
		maxBoundsCenter = cameraToZoom.transform.position;
	}

	/// <summary>
	/// Sets the zoom, held between minOrthographicSize and the widest view, and keeps the view
	/// inside the bounds; a size at the widest centres the view.
	/// </summary>
	public void Zoom(float orthographicSize, Vector3 center) {
		if (cameraToZoom == null) {
			return;
		}
		float size = Mathf.Clamp(orthographicSize, minOrthographicSize, maxOrthographicSize);
		cameraToZoom.orthographicSize = size;
		float room = maxOrthographicSize - size;
		float horizontalRoom = room * cameraToZoom.aspect;
		cameraToZoom.transform.position = new Vector3(
			Mathf.Clamp(center.x, maxBoundsCenter.x - horizontalRoom, maxBoundsCenter.x + horizontalRoom),
			Mathf.Clamp(center.y, maxBoundsCenter.y - room, maxBoundsCenter.y + room),
			cameraToZoom.transform.position.z);
	}

	/// <summary>
	/// Top banner hidden: the whole view is free, so the camera goes back to its widest view.
	/// </summary>
	public void BigCameraPosition() {
		Zoom(maxOrthographicSize, maxBoundsCenter);
	}

	/// <summary>
	/// Top banner shown: the view moves down by bannerOffset, inside the bounds.
	/// </summary>
	public void SmallCameraPosition() {
		Zoom(maxOrthographicSize - bannerOffset, maxBoundsCenter - new Vector3(0f, bannerOffset, 0f));
	}
}
