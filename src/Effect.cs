using UnityEngine;

/**
 * Represents a simple effect that should be executed ONLY BY THE EFFECT MANAGER
 */
public abstract class Effect
{
    /// <summary>
    /// Set by EffectManager.AddEffect; removal looks the effect up by this key.
    /// </summary>
    public string key;

    protected System.Action finishedCallback;

    protected Effect(System.Action finishedCallback = null)
    {
        this.finishedCallback = finishedCallback;
    }

    /**
     * Called by the manager on START method
     */
    public virtual void EffectStart() { }

    /**
     * Updates the effect
     */
    public abstract void EffectUpdate(float deltaTime); 

    /**
     * Check if the effect finished
     */
    public abstract bool IsFinished();

    /**
     * Resets the efect for reuse
     */
    public virtual void EffectReset() { }

    /**
     * Terminates the efect forcing the effect to finish
     */
    public virtual void EffectTerminate() { }

    ////// Inner use methods

    public void InnerEffectUpdate(float deltaTime)
    {
        EffectUpdate(deltaTime);
        // The callback runs before removal, so it can still see the effect in the manager.
        if (IsFinished())
        {
            if (finishedCallback != null)
            {
                finishedCallback();
            }
            EffectFinished();
        }
    }

    /**
     * Removes this from manager where was added
     * Can be overrided to make special actions when finishing
     */
    public virtual void EffectFinished()
    {
        // Removes without reset, so EffectTerminate snaps the target to its final value.
        EffectManager.instance.RemoveEffect(this, false);
    }
}
