/*
 * One selectable card in the hand view. Init fills its name and icon from a Card and links it to
 * CardsViewController. OnClick toggles selection, reports the change to that controller and
 * restarts a one-second animation that Update runs, growing and brightening a selected card or
 * shrinking and greying a deselected one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class UI_Card : MonoBehaviour
{

    public Text countryName;
    public Image icon;
    public Sprite baloon, cannon, ship, joker;
    public LayoutElement upperFill;
    public bool selected = false;
    public CardsViewController cvg;
    public Card card;
	public Color beige = new Color(0.94f, 0.9f, 0.82f, 1);
	public float time;
	Image Card_Image;
	Text Card_Text;
    
	void Update()
	{
		// time starts at 0, so a new card animates toward the deselected look in its first second.
		// After time reaches 1, Update changes nothing until OnClick resets it.
		if(time < 1)
		{
			time += Time.deltaTime;
			
			if(Card_Image == null || Card_Text == null)
			{
				// GetComponentInChildren searches this object first and then its children, so the
				// cached Image and Text may sit on the card root itself.
				Card_Image = GetComponentInChildren<Image>();
				Card_Text = GetComponentInChildren<Text>();
			}
			if(selected)
			{
				// The lerp factor is the elapsed time, applied each frame to the current height.
				// For example, at time 0.5 a height of 200 moves to 400; once time reaches 1, the
				// height lands exactly on 600. The colors use time * 2, so they finish after half
				// a second.
				upperFill.preferredHeight = Mathf.Lerp(upperFill.preferredHeight, 600, time);
				Card_Image.color = Color.Lerp(Color.grey, Color.white, time * 2);
				Card_Text.color = Color.Lerp(Color.grey, beige, time * 2);
			}
			else
			{
				upperFill.preferredHeight = Mathf.Lerp(upperFill.preferredHeight, 0, time);
				Card_Image.color = Color.Lerp(Color.white, Color.grey, time * 2);
				Card_Text.color = Color.Lerp(beige, Color.grey, time * 2);
			}
		}
	}

	public void Init(Card card)
	{
		this.countryName.text = Localization.Instance.Localize(card.Nation.localizationKey).ToUpper();
		this.card = card;
		switch (card.CardType)
		{
			case CardType.BALOON:
				this.icon.sprite = baloon;
				break;
			case CardType.CANNON:
				this.icon.sprite = cannon;
				break;
			case CardType.SHIP:
				this.icon.sprite = ship;
				break;
			case CardType.JOKER:
				this.icon.sprite = joker;
				break;
			default:
				break;
		}
		cvg = CardsViewController.Instance;
	}

	public void OnClick()
	{
       AudioManager.instance.ForcePlaySfx("snd_selectCard"); 
		// Resetting time restarts the Update animation from its current height. The controller is
		// notified before selected flips, so it sees the card's previous state.
		time = 0;
		if(selected)
		{
			cvg.cardDeselected(this);
			selected = false;
		}
		else
		{
			cvg.cardSelected(this);
			selected = true;
		}
	}

}
