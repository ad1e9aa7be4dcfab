/*
 * Fills the game-over panel with one achievement entry for each achievement the first local player
 * earned this game, and does this only once per component.
 */
using UnityEngine;

public class GameOverAchievementPanel : MonoBehaviour
{
    public GameObject container;
    public GameObject AchievementIconDescription;
    public bool initialized = false;

    public GameOverAchievementPanel()
    {

    }

    public void Init()
    {
        if(initialized){
            return;
        }
        initialized = true;

        foreach(Player p in Game.Instance.Players){
            if(GameViewController.Instance.IsPlayerLocal(p)){
                foreach(int id in p.achievementsThisGame){
                    GameObject go = Instantiate(AchievementIconDescription);

                    go.transform.SetParent(container.transform);
                    go.GetComponent<AchievementDescription>().Init(id);
                    // SetParent keeps the world scale by default, so the scale is set back to 1 to
                    // match the container's layout.
                    go.transform.localScale = new Vector3(1,1,1);
                }
                break;
            }
        }
    }

}
