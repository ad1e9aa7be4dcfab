/*
 * Steps through TutorialsPanels one at a time, and resets and deactivates the tutorial when going
 * back from the first panel or forward past the last. Reset reactivates the first three children
 * and hides the rest, whatever TutorialsPanels holds.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour, IFocusable {

    public GameObject[] TutorialsPanels;
    private int CurrentTutorialIndex;

    /// <summary>
    /// TutoIndex is 1-based for the panel being left: with 4 panels, NextTutorial(4) hides panel 3
    /// and calls End.
    /// </summary>
    public void NextTutorial(int TutoIndex)
    {
        TutorialsPanels[TutoIndex - 1].SetActive(false);
		AudioManager.instance.PlaySfx ("snd_button");
        if (TutoIndex == TutorialsPanels.Length)
        {
            End();
        }
        else
		    TutorialsPanels[TutoIndex].SetActive(true);

        CurrentTutorialIndex = TutoIndex;
	}

    public void PreviousTutorial(){
        // CurrentTutorialIndex holds the panel shown, since NextTutorial stores the index of the
        // panel it opened.
        TutorialsPanels[CurrentTutorialIndex].SetActive(false);
        if (CurrentTutorialIndex == 0)
        {
            Reset();
            gameObject.SetActive(false);
        }
        else
        {
            TutorialsPanels[CurrentTutorialIndex - 1].SetActive(true);
            CurrentTutorialIndex--;
        }
    }

    void OnEnable()
    {
        // Reset shows the first panel again, so a reopened tutorial starts from it.
        CurrentTutorialIndex = 0;
    }
    public void Reset()
    {
		AudioManager.instance.PlaySfx ("snd_back");
        int i = 0;
        foreach (Transform child in transform)
        {
            if (i < 3)
                child.gameObject.SetActive(true);
            else
                child.gameObject.SetActive(false);
            i++;
        }
    }

    public void Close()
    {
		AudioManager.instance.PlaySfx ("snd_button");
        Reset();
        gameObject.SetActive(false);
    }

    public void End()
    {
        Reset();
        gameObject.SetActive(false);
    }
}
