/*
 * A clickable territory that stores its id, neighbours, continent, owner and troop counts. It
 * recolours its sprite when the owner changes and forwards mouse presses to
 * GameInputViewController. Its connection helpers compare neighbours' owners or continents, so
 * they rely on Map.Awake having linked each nation to its continent. Its state is saved to and
 * restored from a two-key table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class Nation : MonoBehaviour
{
    public string localizationKey;
    public int nationId;
    public List<Nation> connections;
	[Header ("A continent is generated when game launches by Map script")]
	public Continent continent;
	protected SpriteRenderer sprite;
	private SpriteRenderer tankSprite;
	public CardType cardType;

    private Player owner;
	public Player Owner{
		get{return owner;}
		set{ 
			owner = value;
			// Sprite colour follows ownership; ColorForPlayer gives white when there is no owner.
			sprite.color = ColorForPlayer (owner);
		}
	}
    public int troops;
    public int Troops
    {
        get { return troops; }
        set { troops = value; }
    }

	public int NumberOfTroopsReceivedThisRound{
		get{ return numberOfTroopsReceivedThisRound; }
		set{numberOfTroopsReceivedThisRound = value;}
	}

	public int numberOfTroopsReceivedThisRound;

	public int NumberOfTroopsAvailableForMovement{
		// Troops received this round cannot move; otherwise one troop must stay. Example: 7 troops
		// with 3 received gives 4, and with none received gives 6.
		get{ return numberOfTroopsReceivedThisRound <= 0 ? troops - 1 : troops - numberOfTroopsReceivedThisRound; }
	}

	void Awake ()
	{
		sprite = GetComponent<SpriteRenderer> ();
		// The tank marker is the first child's sprite, so the object needs at least one child.
		tankSprite = transform.GetChild (0).GetComponent<SpriteRenderer> ();
    }

	public Vector3 TankPosition(){
		return tankSprite.transform.position;
	}

    /** Check if this nation is connected to a nation not controlled by its owner.
     */
	public bool HasEnemyConnection ()
	{
		foreach (Nation connection in connections) {
			// Compares against the owner field, so when both this nation and a neighbour are
			// unowned, the neighbour does not count as an enemy.
			if (connection.Owner != owner) {
				return true;
			}
		}
		return false;
	}

    public bool IsConnectedTo(Nation nation)
    {
        return connections.Contains(nation);
    }

	public bool IsConnectedToNationOwnedBy(Player player){
		foreach (Nation connection in connections) {
			if (connection.Owner == player) {
				return true;
			}
		}
		return false;
	}

	public bool HasFriendlyConnection ()
	{
		foreach (var connection in connections) {
			if (connection.Owner == owner)
				return true;
		}
		return false;
	}

	public static bool IsConnectionIntercontinental(Nation a, Nation b){
		return a.continent != b.continent;
	}

	public bool HasIntercontinentalConnection(){
		foreach (var connection in connections) {
			if(IsConnectionIntercontinental (this, connection)){
				return true;
			}
		}
		return false;
	}
		
	public int GetEnemyControlledNationConnectionsCount(Player player){
		int count = 0;
		foreach (var nation in connections) {
			if (nation.Owner != player)
				count++;
		}
		return count;
	}

    public Color ColorForPlayer(Player player)
    {
		if (player == null)
			return Color.white;
		return ColorManager.getColor (player.colorId);
    }

	public void UpdateState (System.Collections.Hashtable nationHt)
	{
		// Both keys must be present. Values go through ToString, so stored ints and strings both
		// parse, and the troop label text is refreshed.
		troops = int.Parse (nationHt ["troops"].ToString ());
		numberOfTroopsReceivedThisRound = int.Parse (nationHt ["troopsReceivedThisRound"].ToString ());
		gameObject.GetComponentInChildren<TextMesh> ().text = troops.ToString();
	}

	public void SaveState (System.Collections.Hashtable nationHt)
	{
		nationHt ["troops"] = troops;
		nationHt ["troopsReceivedThisRound"] = numberOfTroopsReceivedThisRound;
	}

	void OnMouseDown(){
		// Presses over UI elements are ignored, so clicks on overlays do not reach the nation.
		if (!EventSystem.current.IsPointerOverGameObject ()) {
			GameInputViewController.Instance.OnPress (true, this);
		}
	}

	void OnMouseUp(){
		if (!EventSystem.current.IsPointerOverGameObject ()) {
			GameInputViewController.Instance.OnPress (false, this);
		}
	}
}
