/*
 * Fills one achievement's detail card with the icon, name and description that
 * AchievementManager.Instance returns for the given id.
 */
using UnityEngine;
using UnityEngine.UI;
public class AchievementDescription : MonoBehaviour {

    public Image icon;
    public Text achievementName;
    public Text description;

    public void Init(int id){
		AchievementManager achMan = AchievementManager.Instance;
		icon.sprite = achMan.getAchievementSprite(id);
		achievementName.text = achMan.getAchievementName (id);
		description.text = achMan.getAchievementDescription(id);
	}
}
