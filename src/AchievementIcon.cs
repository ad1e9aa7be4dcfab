/*
 * Loads one achievement's tag, name, description and sprite from AchievementManager by its index.
 * It hands them, with this GameObject, to ProfileViewController when ChangeCurrentAchievement
 * runs, and the icon at index 0 does so during Init.
 */
using UnityEngine;
public class AchievementIcon : MonoBehaviour {

	public string achievementName;
	public string achievementTag;

	public string description;

	public void Init(int positionInManager){
		AchievementManager achMan = AchievementManager.Instance;
		achievementTag = achMan.getAchievementTag (positionInManager);
		achievementName = achMan.getAchievementName (positionInManager);
		description = achMan.getAchievementDescription(positionInManager);
		// The sprite comes straight from the AchivSprites array, so the index must lie within it.
		gameObject.GetComponent<UnityEngine.UI.Image> ().sprite = achMan.AchivSprites [positionInManager];
		if(positionInManager == 0) //por defecto debe tener descrito el conquistar paises
		{
			ChangeCurrentAchievement();
		}
	}

	public void ChangeCurrentAchievement(){
		ProfileViewController achViewController = ProfileViewController.Instance;
		achViewController.showAchievement (gameObject, achievementName, description, gameObject.GetComponent<UnityEngine.UI.Image> ().sprite);
	}
}
