using UnityEngine;

/// <summary>
/// <para>This class is responisble for handling input stuff for the game
/// </para>
/// </summary>
public class GameInputViewController : MonoBehaviour
{
    GameViewController gameViewController;

    // Editor variables
    public float repeatPressTime = 0.15f;
	public float initialHoldTime = 0.5f;

    // Inputs from other classes
    bool isPressed;

    // Timers
    bool held;
    bool dragged;
    float timeHeld;
    float timeSinceLastTouchEvent;
    public Nation lastTouchedNation;
    public static GameInputViewController Instance;

	// Use this for initialization
	void Awake ()
	{
        gameViewController = GetComponent<GameViewController>();
        Instance = this;
	}

    void OnDestroy()
    {
        Instance = null;
    }

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame, and regulates the frequency of touch events
	void Update ()
	{
        // While pressed and not yet held, time accumulates; past initialHoldTime the press becomes
        // a hold and repeats start at once.
        if (isPressed && !held) {
			timeHeld += Time.deltaTime;
			if (timeHeld > initialHoldTime) {
				held = true;
				// Seeding the timer with repeatPressTime makes the first repeat fire on the same
				// frame the hold begins.
				timeSinceLastTouchEvent = repeatPressTime;
			}
		} 
		if(held)
		{
			timeSinceLastTouchEvent += Time.deltaTime;
			if (timeSinceLastTouchEvent >= repeatPressTime) {
				GenerateTouchEvent(true);
				// Subtracting rather than resetting keeps leftover time, so with 0.15 repeats and
				// a 0.2 frame the next repeat comes 0.1 later.
				timeSinceLastTouchEvent -= repeatPressTime;
			}
		}
	}
	
	public void OnPress(bool isDown, Nation nation)
	{
		
		if(isDown)
		{
			timeHeld = 0;
			isPressed = true;
			held = false;
			dragged = false;
			lastTouchedNation = nation;
		}
		else
		{
			isPressed = false;
			// Releasing after a hold ends the repeats without sending one more tap.
			if(held)
			{
				held = false;
				return;
			}

			else if(!dragged)
				GenerateTouchEvent(held);
		}

	}
	
	/// <summary>
	/// A drag cancels both the pending tap and any hold repeats until the next press.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		held = false;
		isPressed = false;
		dragged = true;
	}

	void GenerateTouchEvent(bool held)
	{
		// Taps are dropped unless the active player is local, a tool is set and that player has no
		// queued actions.
		if(lastTouchedNation != null && gameViewController.IsPlayerLocal(gameViewController.Game.GetActivePlayer()) && gameViewController.playerTool != null)
		{
			if (gameViewController.Game.GetActivePlayer().ActionQueue.Count == 0)
			{
				gameViewController.playerTool.OnTap(lastTouchedNation);
			}
		}			
		
	}
}
