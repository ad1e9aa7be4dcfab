/*
 * Tweens a sprite's color from its current value toward a target color over a fixed duration,
 * advanced by the effect manager's fixed-step updates. The constructor records the starting color
 * and works out a per-second rate for each channel from its gap to the target, so all four
 * channels arrive together. Each update moves every channel by its rate times the time step and
 * stops it at the target. Reset and terminate snap the renderer to the start color or to the
 * target color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/**
 * Represents a change of color of a sprite swaping its value
 * from initial to objetive
 */
public class ChangeColorEffect : Effect
{
    protected float effectDuration;

    protected Color objetiveColor;

    protected Color initialColor;

    protected SpriteRenderer renderer;

    protected float redPigmentationAditionPerSecond;

    protected float greenPigmentationAditionPerSecond;

    protected float bluePigmentationAditionPerSecond;

    protected float alphaAditionPerSecond;

    public ChangeColorEffect(float effectDuration, Color objetiveColor, GameObject objetive, System.Action finishedCallback = null) : base(finishedCallback)
    {
        this.effectDuration = effectDuration;
        this.objetiveColor = objetiveColor;
        // The object must carry a SpriteRenderer, because the starting color and all four rates
        // are read from it right away.
        this.renderer = objetive.GetComponent<SpriteRenderer>();
        this.initialColor = this.renderer.color;
        CalculateDifference();
    }

    /**
     * Sets how much will be added to each color component every seconds
     * to ensure all the components changes will finalize at the same moment
     */ 
    public virtual void CalculateDifference()
    {
        // Example: a target red of 1.0 with a current red of 0.2 over 0.5 s gives a rate of 1.6
        // per second.
        redPigmentationAditionPerSecond = (objetiveColor.r - renderer.color.r) / effectDuration;
        greenPigmentationAditionPerSecond = (objetiveColor.g - renderer.color.g) / effectDuration;
        bluePigmentationAditionPerSecond = (objetiveColor.b - renderer.color.b) / effectDuration;
        alphaAditionPerSecond = (objetiveColor.a - renderer.color.a) / effectDuration;
    }

    public override void EffectUpdate(float deltaTime)
    {
        Color actualColor = renderer.color;

        actualColor.r = AddPigmentation(redPigmentationAditionPerSecond, actualColor.r, objetiveColor.r, deltaTime);
        actualColor.g = AddPigmentation(greenPigmentationAditionPerSecond, actualColor.g, objetiveColor.g, deltaTime);
        actualColor.b = AddPigmentation(bluePigmentationAditionPerSecond, actualColor.b, objetiveColor.b, deltaTime);
        actualColor.a = AddPigmentation(alphaAditionPerSecond, actualColor.a, objetiveColor.a, deltaTime);

        renderer.color = actualColor;
    }

    /**
     * Adds the specified value to the color component
     */
    protected virtual float AddPigmentation(float adition, float actual, float objetive, float deltaTime)
    {
        // A channel already at or past its target in the direction of travel snaps to the target.
        // This is how an overshoot from the previous step gets corrected.
        if ((adition < 0 && actual <= objetive) || (0 < adition && objetive <= actual))
        {
            return objetive;
        }

        // Rates under 0.01 per second jump straight to the target instead of creeping toward it.
        // This also covers a zero rate, which the first check does not catch.
        if (Math.Abs(adition) < 0.01f)
        {
            return objetive;
        }
        // This step is not clamped itself, so it can overshoot; the check above pulls the channel
        // back on the next update.
        return actual + adition * deltaTime;
    }

    public override bool IsFinished()
    {
        // Once every channel is within 0.01, the finished effect removes itself through the
        // manager. Removal terminates it, which sets the color exactly to the target.
        return Math.Abs(renderer.color.r - objetiveColor.r) < 0.01f &&
            Math.Abs(renderer.color.g - objetiveColor.g) < 0.01f &&
            Math.Abs(renderer.color.b - objetiveColor.b) < 0.01f &&
            Math.Abs(renderer.color.a - objetiveColor.a) < 0.01f;
    }

    public override void EffectReset()
    {
        renderer.color = initialColor;
    }

    public override void EffectTerminate()
    {
        renderer.color = objetiveColor;
    }
}
