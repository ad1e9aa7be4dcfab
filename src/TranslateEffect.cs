/*
 * Moves a Transform in world space from its current position to a target over a duration. Per-axis
 * rates are computed once, so all three axes arrive together. Each update steps x, y and z by rate
 * times the time step and stops each at its target. The effect counts as finished once all three
 * are within 0.001. Reset and terminate snap the Transform to the start position or to the target
 * position.
 */
using UnityEngine;

/**
 * Represents a change of position of a game object swaping its transform
 * from initial to objetive
 */
public class TranslateEffect : Effect
{
    protected float effectDuration;

    protected Vector3 positionObjetive;

    protected Vector3 initialPosition;

    protected Transform objetive;

    protected float xAditionPerSecond;

    protected float yAditionPerSecond;

    protected float zAditionPerSecond;

    public TranslateEffect(float effectDuration, Vector3 positionObjetive, Transform objetive, System.Action finishedCallback = null) : base(finishedCallback)
    {
        this.effectDuration = effectDuration;
        this.positionObjetive = positionObjetive;
        // EffectReset restores this start position, so removing the effect with reset puts the
        // object back here.
        this.initialPosition = objetive.position;
        this.objetive = objetive;
        CalculateDifferences();
    }

    /**
     * Sets how much will be added to the x,y,z components every seconds
     * to ensure all the components changes will finalize at the same moment
     */
    protected void CalculateDifferences()
    {
        // Example: moving x from -4 to 4 over 0.5 s gives 16 units per second, so a 0.02 s fixed
        // step moves it 0.32.
        xAditionPerSecond = (positionObjetive.x - objetive.position.x) / effectDuration;
        yAditionPerSecond = (positionObjetive.y - objetive.position.y) / effectDuration;
        zAditionPerSecond = (positionObjetive.z - objetive.position.z) / effectDuration;
    }

    public override void EffectUpdate(float deltaTime)
    {
        float newX = objetive.position.x + xAditionPerSecond * deltaTime;
        // With a negative rate, the value is kept while it is still above the target; otherwise it
        // is set to the target. A zero rate takes the second branch and leaves the axis unchanged.
        newX = (xAditionPerSecond < 0
                    ? (positionObjetive.x < newX ? newX : positionObjetive.x)
                    : (newX <= positionObjetive.x ? newX : positionObjetive.x));
        float newY = objetive.position.y + yAditionPerSecond * deltaTime;
        newY = (yAditionPerSecond < 0
                    ? (positionObjetive.y < newY ? newY : positionObjetive.y)
                    : (newY <= positionObjetive.y ? newY : positionObjetive.y));
        float newZ = objetive.position.z + zAditionPerSecond * deltaTime;
        newZ = (zAditionPerSecond < 0
                    ? (positionObjetive.z < newZ ? newZ : positionObjetive.z)
                    : (newZ <= positionObjetive.z ? newZ : positionObjetive.z));

        // All three axes are written in one assignment.
        objetive.transform.position = new Vector3(newX, newY, newZ);
    }

    public override bool IsFinished()
    {
        return Mathf.Abs(objetive.position.x - positionObjetive.x) < 0.001f &&
            Mathf.Abs(objetive.position.y - positionObjetive.y) < 0.001f &&
            Mathf.Abs(objetive.position.z - positionObjetive.z) < 0.001f;
    }

    public override void EffectReset()
    {
        objetive.transform.position = initialPosition;
    }

    public override void EffectTerminate()
    {
        objetive.transform.position = positionObjetive;
    }
}
