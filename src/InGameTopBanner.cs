/*
 * Collapses or expands the top banner and moves the camera to match. On a 4:3 screen the animator
 * is disabled and the banner is left as is; on other aspects it starts collapsed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class InGameTopBanner : MonoBehaviour
{
	public List<GameObject> hideTopBannerElements;
	public List<GameObject> showTopBannerElements;
	public GameObject hideButton, showButton;
	public PinchZoom pinchZoom;
	public Animator animator;
    public NewPlayersTurnOrder playerOrder;	

	void Start()
	{
		// Overwrites any inspector-assigned animator, so an Animator must sit on this same object.
		animator = GetComponent<Animator>();
		if(Mathf.Approximately(Camera.main.aspect, 4f/3f))
		{
			animator.enabled = false;
		}
		else
		{
			ShowHideBanner(false);
		}
	}
	
	/// <summary>
	/// The animator flag, both buttons and the order panel all follow the same active value, while
	/// the camera gets the small position when active and the big one otherwise.
	/// </summary>
	public void ShowHideBanner(bool active)
	{
		if(!active)
		{
			pinchZoom.BigCameraPosition();
		}
		else
		{
			pinchZoom.SmallCameraPosition();
		}
		
		animator.SetBool("HideBanner", active);
		hideButton.SetActive(active);
		showButton.SetActive(!active);

        if (active)
        {
            playerOrder.ShowOrderPanel();
        }
        else
        {
            playerOrder.HideOrderPanel();
        }
	}	
}
