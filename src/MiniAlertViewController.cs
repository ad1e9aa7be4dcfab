/*
 * Shows a short toast that fades in over 0.5 units, holds for duration and fades out over 0.25
 * units, with time scaled by velocity. Show starts it, and Update animates it and hides both
 * objects when idle.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniAlertViewController : MonoBehaviour {
   
	public Text msg;
	public Image imgBg;		
	public float velocity;
	public float duration;
	private float time;
	private bool showing;
	private float alpha;

	public static MiniAlertViewController Instance {
		get {
			return FindObjectOfType (typeof(MiniAlertViewController)) as MiniAlertViewController;
		}
	}

	public void Show( string message ){
		// A new message is dropped while one is still showing.
		if(!showing){
			msg.text = message;
			showing = true;
			time = 0;
		}
	}

	/// <summary>
	/// With velocity 1 and duration 2, opacity is full at 0.5 s, fading starts at 2.5 s and the
	/// toast is hidden after 2.75 s.
	/// </summary>
	void Update(){
		if(showing){
			msg.gameObject.SetActive(true);
			imgBg.gameObject.SetActive(true);
			time += Time.deltaTime *velocity;
			if(time <= 0.5f){ // fade in
				alpha = time / 0.5f;
			}else if( time <= 0.5f + duration){// show
				alpha = 1f;
			}else if(time <= 0.5f + duration + 0.25f){ // fade out
				alpha = 1 - (time - 0.5f - duration)/0.25f;
			}else{ 								// hide
				alpha = 0;
				showing = false;
			}
			msg.color = new Color(0.96f, 0.87f, 0.75f, alpha);
			imgBg.color = new Color(1f,1f,1f,alpha);
		}else{
			msg.gameObject.SetActive(false);
			imgBg.gameObject.SetActive(false);
		}
	}
}
