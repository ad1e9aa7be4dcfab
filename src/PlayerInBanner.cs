/*
 * Shows one player row in the banners: name, seat number and colour. The row greys out and shows
 * the dead marker once PlayerPrefs holds a dead flag for its seat in the current online or offline
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInBanner : MonoBehaviour
{
    public Text playerName;
    public Text playerStatus;
    public Text positionText;
    public Player player;
    public Image ring;
    public Image Circle;
    public GameObject Dead;
    public GameObject divider;

    public int position;

    public void Init(Player player, int position){
        this.player = player;
        this.position = position;
        this.playerName.text = player.playerName;
        this.positionText.text = (position + 1) + "";
        this.Circle.color = ColorManager.getColor(player.colorId);
    }

    public void setDead(){
        this.playerName.color = new Color(0.36f, 0.33f, 0.26f);
        this.Dead.SetActive(true);
    }

    public void setLast(bool set){
        this.divider.SetActive(set);
    }

    void Update(){
        bool dead;

        if(Data.Instance.online){
            // Polled every frame. A nonzero value, such as key "Player2DeadOffline" for seat 2
            // offline, marks the row dead, and setDead runs again each frame while the flag stays
            // set.
            dead = System.Convert.ToBoolean(PlayerPrefs.GetInt("Player" + this.position + "DeadOnline", 0));
        }else{
            dead = System.Convert.ToBoolean(PlayerPrefs.GetInt("Player" + this.position + "DeadOffline", 0));
        }

        if(dead){
            this.setDead();
        }
    }
}
