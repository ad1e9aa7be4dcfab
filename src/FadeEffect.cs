/*
 * Fades a UI Graphic's alpha to a target over a duration at a constant rate, computed once from
 * the starting alpha; red, green and blue are left untouched. Each update adds the rate times the
 * time step and stops at the target. Reset and terminate set the starting alpha or the target
 * alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeEffect : Effect
{
    protected float objetiveAlpha;

    protected float initialAlpha;

    protected float effectDuration;

    protected Graphic objetive;

    protected float alphaAditionPerSecond;

    public FadeEffect(float objetiveAlpha, float effectDuration, Graphic objetive, System.Action finishedCallback = null) : base(finishedCallback)
    {
        this.objetiveAlpha = objetiveAlpha;
        this.initialAlpha = objetive.color.a;
        this.effectDuration = effectDuration;
        this.objetive = objetive;
        // Example: fading alpha from 1 to 0 over 0.5 s gives -2 per second, so a 0.02 s step
        // lowers alpha by 0.04.
        alphaAditionPerSecond = (this.objetiveAlpha - this.objetive.color.a) / this.effectDuration;
    }

    public override void EffectUpdate(float deltaTime)
    {
        float newAlpha = objetive.color.a;
        newAlpha += alphaAditionPerSecond * deltaTime;
        // Clamps in the direction of travel so alpha never passes the target. A zero rate takes
        // the second branch and leaves alpha unchanged.
        newAlpha = (alphaAditionPerSecond < 0 
                    ? (objetiveAlpha <= newAlpha ? newAlpha : objetiveAlpha)
                    : (newAlpha <= objetiveAlpha ? newAlpha : objetiveAlpha));
        objetive.color = new Color(objetive.color.r, objetive.color.g, objetive.color.b, newAlpha);
    }

    public override bool IsFinished()
    {
        // The effect counts as finished once alpha is within 0.001 of the target.
        return Mathf.Abs(objetive.color.a - objetiveAlpha) < 0.001f;
    }

    public override void EffectReset()
    {
        objetive.color = new Color(objetive.color.r, objetive.color.g, objetive.color.b, initialAlpha);
    }

    public override void EffectTerminate()
    {
        objetive.color = new Color(objetive.color.r, objetive.color.g, objetive.color.b, objetiveAlpha);
    }
}
