/*
 * Animates a RectTransform's width (sizeDelta.x) toward a target at a constant rate computed once
 * from the starting width, keeping the height unchanged. Each update adds the rate times the time
 * step and stops at the target. Reset and terminate set the starting width or the target width.
 */
using UnityEngine;

/**
 * Represents a change of width of a game object swaping its width
 * from initial to objetive
 */
public class WidenEffect : Effect
{
    protected float objetiveWidth;

    protected float initialWidth;

    protected float effectDuration;

    protected RectTransform objetive;

    protected float widthAditionPerSecond;

    public WidenEffect(float objetiveWidth, float effectDuration, RectTransform objetive, System.Action finishedCallback = null) : base(finishedCallback)
    {
        this.objetiveWidth = objetiveWidth;
        this.initialWidth = objetive.sizeDelta.x;
        this.effectDuration = effectDuration;
        this.objetive = objetive;
        // Example: widening from 535 to 1115 over 0.5 s gives 1160 per second, so a 0.02 s step
        // adds 23.2.
        widthAditionPerSecond = (this.objetiveWidth - this.objetive.sizeDelta.x) / this.effectDuration;
    }

    public override void EffectUpdate(float deltaTime)
    {
        float newWidth = objetive.sizeDelta.x;
        newWidth += widthAditionPerSecond * deltaTime;
        // Clamps in the direction of travel so the width never passes the target.
        newWidth = (widthAditionPerSecond < 0
                    ? (objetiveWidth <= newWidth ? newWidth : objetiveWidth)
                    : (newWidth <= objetiveWidth ? newWidth : objetiveWidth));

        objetive.sizeDelta = new Vector2(newWidth, objetive.sizeDelta.y);
    }

    public override bool IsFinished()
    {
        // The effect counts as finished once the width is within 0.001 of the target.
        return Mathf.Abs(objetive.sizeDelta.x - objetiveWidth) < 0.001f;
    }

    public override void EffectReset()
    {
        objetive.sizeDelta = new Vector2(initialWidth, objetive.sizeDelta.y);
    }

    public override void EffectTerminate()
    {
        objetive.sizeDelta = new Vector2(objetiveWidth, objetive.sizeDelta.y);
    }
}
