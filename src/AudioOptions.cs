/*
 * Holds a serializable set of playback settings that can be edited in the Unity inspector or built
 * in code.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioOptions
{	
	[Tooltip("Set the source to loop. If loop points are defined in the clip, these will be respected.")]
	public bool loop = false;
	
	[Range(0f, 1f)]
    public float volume = 1f;
	
	[Tooltip("Play sound when the scene loads")]
	public bool playOnAwake = true;
	
	[Range(-3f, 3f)]
	public float pitch = 1;
	
	[Range(0, 255)]
	public int priority = 128;
	
	/// <summary>
	/// The Range attributes only bound the inspector sliders; values passed here are stored
	/// unclamped.
	/// </summary>
	public AudioOptions(float volume = 1f, bool loop = false, bool playOnAwake = true, float pitch = 1, int priority = 128)
	{
		this.volume = volume;
		this.loop = loop;
		this.playOnAwake = playOnAwake;
		this.pitch = pitch;
		this.priority = priority;
	}
	
}
