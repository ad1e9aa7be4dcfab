/*
 * Runs a collapsible banner that lists the players and marks whose turn it is. show and Hide set
 * targets, and Update eases the banner height and the container's vertical offset toward them over
 * displacementTime. The banner hides itself six seconds after opening. NextPlayer rings the
 * current row and scrolls to it. setPlayerLost stores the dead flag that the rows poll, and
 * setPositionOrder renumbers the living players after the last one in the round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayersBanner : MonoBehaviour
{
    public GameObject PlayersContainer;
    public GameObject playerInBannerPrefab;

    bool isDown = false;
    int currentPlayerPosition = 0;
    int lastCurrentHeight = 615;
    int targetHeight = 615;
    /// <summary>
    /// Starts above displacementTime, so no resize runs until show or Hide resets it to 0.
    /// </summary>
    float t = 1;
    float autoHideTime = 6f;
    /// <summary>
    /// Starts equal to autoHideTime, which keeps the auto-hide countdown idle until show resets it.
    /// </summary>
    float timerForAutoHide = 6f;
    float timerForPlayerDisplacement = 0.8f;
    float displacementTime = 0.8f;
    float initY;
    float targetY;

    PlayerInBanner currentPlayer = null;

    List<PlayerInBanner> playersList;

    public Sprite ringOff;
    public Sprite ringOn;

    public GameObject displayButton;

    int lastPosition = 0;

    public void Init(List<Player> players)
    {
        playersList = new List<PlayerInBanner>();

        int i = 0;
        foreach (Player p in players){
            GameObject go = Instantiate(playerInBannerPrefab);
            go.transform.SetParent(PlayersContainer.transform);

            PlayerInBanner playerDataInBanner = go.GetComponent<PlayerInBanner>();
            playersList.Add(playerDataInBanner);

            playerDataInBanner.Init(p,i++);
            go.transform.localScale = new Vector3(1,1,1);
        }
    }

    public void setPlayerLost(Player p)
    {
        foreach(PlayerInBanner pi in playersList){
            if(pi.player == p){
                if(Data.Instance.online){
                    PlayerPrefs.SetInt("Player" + pi.position + "DeadOnline", 1);
                }else{
                    PlayerPrefs.SetInt("Player" + pi.position + "DeadOffline", 1);
                }

                // setDead activates the Dead marker before renumbering, so this player is already
                // skipped as dead.
                pi.setDead();
                setPositionOrder();
            }
        }
    }

    public void NextPlayer(string playerID)
    {
        if(currentPlayer != null){
            currentPlayer.ring.sprite = this.ringOff;
            currentPlayer.playerStatus.text = "";
        }

        foreach(PlayerInBanner pi in playersList){
            if(pi.player.playerId == playerID){
                currentPlayer = pi;
                currentPlayerPosition = pi.position;
            }
        }

        // If no row matched the ID, currentPlayer is still the previous row, so its ring is turned
        // back on.
        if(currentPlayer != null)
            currentPlayer.ring.sprite = this.ringOn;

        timerForPlayerDisplacement = 0f;
        initY = ((RectTransform)this.PlayersContainer.transform).localPosition.y;
    }

    public void UpdateStatus(String s)
    {
        if(currentPlayer == null){
            // Falls back to the last row when no turn has started yet; the list must not be empty.
            currentPlayer = playersList[playersList.Count - 1];
        }

        currentPlayer.playerStatus.text = s;
    }

    // Update is called once per frame
    void Update ()
    {
        if(t < displacementTime){
            t += Time.deltaTime;

            this.GetComponent<RectTransform>().sizeDelta = new Vector2(1024, Mathf.Lerp(lastCurrentHeight, targetHeight , t/displacementTime));
        }

        if(timerForAutoHide < autoHideTime){
            timerForAutoHide += Time.deltaTime;

            // Six seconds after opening, click sees isDown and calls Hide, which stops the
            // countdown.
            if(timerForAutoHide > autoHideTime){
                this.click();
            }
        }


        if(timerForPlayerDisplacement < displacementTime){
            timerForPlayerDisplacement += Time.deltaTime;

            var pcRect = (RectTransform)PlayersContainer.transform;

            if(isDown){
                // Each row is 310 units over a base of 355. With 4 players, the open banner is 4 ×
                // 310 + 355 = 1595 high and the container moves to 310 × 3 + 355 = 1285. When
                // closed, with the current player at seat 2, it moves to 975.
                targetY = 310 * (playersList.Count - 1) + 355;
            }else{
                targetY = 310 * currentPlayerPosition + 355;
            }

            pcRect.localPosition = new Vector3(pcRect.localPosition.x , Mathf.Lerp(initY, targetY , timerForPlayerDisplacement/displacementTime), 0);
        }
    }

    public void click(){
        AudioManager.instance.PlaySfx("snd_MapScroll");
        if(isDown){
            Hide();
        }else{
            show();
        }
    }

    public void show(){
        lastCurrentHeight = (int)this.GetComponent<RectTransform>().sizeDelta.y;
        targetHeight = playersList.Count * 310 + 355;
        t = 0;
        isDown = true;

        displayButton.transform.rotation = Quaternion.Euler(0, 0, 180);
        timerForAutoHide = 0;

        timerForPlayerDisplacement = 0;
        initY = ((RectTransform)this.PlayersContainer.transform).localPosition.y;
    }

    public void Hide(){
        lastCurrentHeight = (int)this.GetComponent<RectTransform>().sizeDelta.y;
        targetHeight = 615;
        t = 0;
        isDown = false;

        displayButton.transform.rotation = Quaternion.Euler(0, 0, 0);

        // Setting the timer to its limit stops the countdown, including when the user closes the
        // banner before the countdown ends.
        timerForAutoHide = autoHideTime;

        timerForPlayerDisplacement = 0;
        initY = ((RectTransform)this.PlayersContainer.transform).localPosition.y;
    }

    public void setLastInRound(int lastPlayerPos){
        lastPosition = lastPlayerPos;
        setPositionOrder();

        foreach(PlayerInBanner pi in playersList){
            if(pi.position == lastPlayerPos){
                pi.setLast(true);
            }else{
                pi.setLast(false);
            }
        }
    }

    void setPositionOrder(){
        int n;
        int deadInBetween = 0;

        for(int i = 0; i < playersList.Count; i++){
            int j = (i + lastPosition + 1);
            if( j > playersList.Count - 1){
                j = j - playersList.Count;
            }

            PlayerInBanner nextPlayer;
            // A lastPosition of 7 lists the living players in seat order, numbered from 1.
            // Otherwise the seats are walked from just after the last player, wrapping once, so
            // lastPosition must be below Count.
            if(lastPosition == 7)
                nextPlayer = playersList[i];
            else
                nextPlayer = playersList[j];

            if(nextPlayer.Dead.activeInHierarchy){
                nextPlayer.positionText.text = string.Empty;
                deadInBetween++;
                continue;
            }

            if(playersList.Count == 2){
                nextPlayer.positionText.text = (nextPlayer.position + 1) + "";

                continue;
            }

            if(lastPosition == 7){
                n = nextPlayer.position - deadInBetween + 1;
            }else{
                // With 4 living players and last 1, seats 2, 3, 0, 1 give n = 1, 2, -1, 0, and
                // adding the count turns the last two into 3 and 4. If seat 3 is dead, seats 0 and
                // 1 give -2 and -1, which become 2 and 3.
                n = nextPlayer.position - lastPosition - deadInBetween;
            }

            if( n < 1){
                n += playersList.Count;
            }

            nextPlayer.positionText.text = n + "";
        }
    }
}
