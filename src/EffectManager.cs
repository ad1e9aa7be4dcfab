/*
 * Runs a keyed set of Effect objects from one persistent scene object, reached through a static
 * instance that is found lazily if Awake has not set it. Effects are added or replaced by key, and
 * each FixedUpdate advances them with the fixed time step. An effect that reports finished removes
 * itself through this same instance. Removal either resets the effect or terminates it before
 * dropping it. The _iterate flag and startIterationIndex let the update loop record where it
 * stopped if it finds the flag cleared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
    private static EffectManager _instance;

    public static EffectManager instance
    {
        get
        {
            if (_instance == null)
            {
                // This lookup runs only when no instance was set by Awake, and the found object is
                // also kept across scene loads.
                _instance = FindObjectOfType<EffectManager>();
				DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    protected Dictionary<string, Effect> _effects;

    private bool _iterate;

    private int startIterationIndex;

    private int keyCount;

	private void Awake()
	{
        if (_instance == null)
        {
		    _instance = this;
			DontDestroyOnLoad(this);
			Debug.Log("Effect manager instance created.");
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
			Debug.LogWarning("There is already another instance of effect manager.");
        }

		// Every Awake replaces the surviving instance's dictionary with an empty one, including
		// the Awake of a duplicate about to be destroyed.
		instance._effects = new Dictionary<string, Effect>();
		_iterate = true;
        startIterationIndex = 0;
    }

    private void Start()
    {
        foreach (var keyEffectPair in _effects)
        {
            keyEffectPair.Value.EffectStart();
        }
    }

    void FixedUpdate()
    {
        // The loop starts from the saved index only while that index is still in range; otherwise
        // it starts from zero.
        for (int i = _effects.Count > startIterationIndex ? startIterationIndex : 0; i < _effects.Count; i++)
        {
            if (_iterate)
            {
                // The dictionary is copied to an array on each step so it can be indexed. An
                // effect that finishes here removes itself and shrinks Count, which the loop
                // condition rereads on each pass.
                _effects.ToArray()[i].Value.InnerEffectUpdate(Time.fixedDeltaTime);
            }
            else
            {
                startIterationIndex = i;
                break;
            }
        }
        if (_iterate)
        {
            startIterationIndex = 0;
        }
    }

    public Effect AddEffect(Effect effect)
    {
        // Key is a running number plus the type name, e.g. "2-FadeEffect", so no two added effects
        // share a key.
        effect.key = keyCount++ + "-" + effect.GetType();
        return AddEffect(effect.key, effect);
    }

    public Effect AddEffect(string key, Effect effect)
    {
        _iterate = false;
        effect.key = key;
        // Reusing a key replaces the stored effect without resetting or terminating the old one.
        if(_effects.ContainsKey(key))
        {
            _effects[key] = effect;
        }
        else
        {
            _effects.Add(key, effect);
        }
        _iterate = true;
        return effect;
    }

	public void RemoveEffect(Effect effect, bool shouldReset = false)
	{
        RemoveEffect(effect.key, shouldReset);
	}

	public void RemoveEffect(string key, bool shouldReset = false)
	{
		if(_effects.ContainsKey(key))
		{
            _iterate = false;
            // Reset returns the target to its starting state; terminate snaps it to its final
            // state.
            if (shouldReset)
            {
                _effects[key].EffectReset();
            }
            else
            {
                _effects[key].EffectTerminate();
            }
            
            _effects.Remove(key);
            _iterate = true;
		}
	}
}
