/*
 * Plays the attack sound when the explosion starts, and offers a public method that removes the
 * object.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		AudioManager.instance.ForcePlaySfx ("snd_ataque");
	}

	public void Destroy ()
	{
		Destroy (gameObject);
	}
}
