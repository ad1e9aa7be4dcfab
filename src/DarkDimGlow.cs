/*
 * Draws a dark, semi-transparent copy of a nation's sprite over it. CreateGlowFor builds the
 * object and picks one of two modes, and Update then sets the copy's alpha every frame. In looping
 * mode the alpha pulses between 0 and 0.3 without end. In one-shot mode it fades in, holds, fades
 * out and then destroys its own GameObject.
 */
using UnityEngine;

public class DarkDimGlow : MonoBehaviour
{

	SpriteRenderer sprite;
	float time;
	float alpha;
	/// <summary>
	/// Direction of the looping pulse: true counts time up, false counts it down.
	/// </summary>
	bool dir;
	private bool glowOnce;
	/// <summary>
	/// Scale from real seconds to the internal time scale, so 0.5 units of time take 0.625 s.
	/// </summary>
	private float velocity = 0.8f;
	// Use this for initialization
	void Start ()
	{
		sprite = GetComponent<SpriteRenderer> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (glowOnce) {
			// One-shot curve: fade in over 0.5 units, hold until 1.0, fade out by 1.25. That is
			// about 1.56 s of real time at velocity 0.8.
			time += Time.deltaTime * velocity;
			if (time <= 0.5f) {
				alpha = time / 0.5f;
			} else if (time <= 1f) {
				alpha = 1f;
			} else if (time <= 1.25f) {
				alpha = 1 - (time - 1f) / 0.25f;
			} else {
				alpha = 0;
				Destroy (this.gameObject);
			}
			// Caps the darkness at 30% opacity, so a full alpha of 1 becomes 0.3.
			alpha *= 0.3f;
			sprite.color = new Color (0f, 0f, 0f, alpha);
		} else {
			// dir starts false, so on the first frame time drops below 0. It is then clamped to 0
			// and the direction flips upward, making time ping-pong between 0 and 0.5.
			time = dir ? time + Time.deltaTime * velocity : time - Time.deltaTime * velocity;
			if (time >= 0.5f) {
				time = 0.5f;
				dir = !dir;
			} else if (time <= 0) {
				time = 0;
				dir = !dir;
			}
			alpha = time / 0.5f;
			alpha *= 0.3f;
			sprite.color = new Color (0f, 0f, 0f, alpha);
		}
	}

	public static GameObject CreateGlowFor (Nation nation)
	{
		return CreateGlowFor (nation, false);
	}

	/// <summary>
	/// Returns null for a null nation. With glowOnce false the glow pulses until something else
	/// destroys it.
	/// </summary>
	public static GameObject CreateGlowFor (Nation nation, bool glowOnce)
	{
		if (nation == null) {
			return null;
		}
		GameObject glowObject = new GameObject ("Dark Glow ");
		// The 0.01 shift along negative z keeps the glow from sharing the nation's exact depth.
		glowObject.transform.position = nation.transform.position + new Vector3 (0f, 0f, -0.01f);
		SpriteRenderer sprite = glowObject.AddComponent<SpriteRenderer> ();
		SpriteRenderer nationSprite = nation.GetComponent<SpriteRenderer> ();
		sprite.sprite = nationSprite.sprite;
		// Starts fully transparent so nothing shows before the first Update.
		sprite.color = new Color (0, 0, 0, 0);
		DarkDimGlow glow = glowObject.AddComponent<DarkDimGlow> ();
		glow.glowOnce = glowOnce;
		return glowObject;
	}
}
