/*
 * Shows a panel with the turn order for the coming round. Init builds one PlayerInBanner entry per
 * player and sizes the panel. Each setLastInRound call records who played last, renumbers the
 * living players from the one after them, and sets the Animator's "Show" flag for four seconds.
 * The show and hide buttons drive the same flag by hand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewPlayersTurnOrder : MonoBehaviour
{
    public GameObject playerDataPrefab;
    public Transform playersContainer;
    public GameObject panel;
    public Transform panelAnimationStartPosition;
    public Text newRoundText;
    public Button showOrderPanelButton;
    public Button hideOrderPanelButton;

    List<PlayerInBanner> playersList;
    int lastPosition = 0;
    int roundsCount = 0;
    private Vector3 initialPosition;
    private Animator animator;
    private float closeTime = 6f;

    void Awake()
    {
        this.animator = GetComponent<Animator>();
    }

    public void Init(List<Player> players)
    {
        playersList = new List<PlayerInBanner>();
        initialPosition = panel.transform.position;
        panel.transform.position = panelAnimationStartPosition.position;
        // Without rotation the panel starts hidden; any other rotation starts with the panel shown.
        if(GameViewController.Instance.game.RotationType == RotationType.NO_ROTATION_TYPE)
            panel.SetActive(false);
        else
            panel.SetActive(true);

        int i = 0;
        foreach (Player p in players){
            GameObject go = Instantiate(playerDataPrefab);
            go.transform.SetParent(playersContainer);

            PlayerInBanner playerDataInBanner = go.GetComponent<PlayerInBanner>();
            playersList.Add(playerDataInBanner);

            playerDataInBanner.Init(p,i++);
            // SetParent keeps the world scale by default, so the scale is reset to 1 after
            // parenting.
            go.transform.localScale = new Vector3(1,1,1);;
        }

        ResizePanel(players.Count);
    }

    public void setLastInRound(int lastPlayerPos)
    {
        lastPosition = lastPlayerPos;
        roundsCount++;

        setPositionOrder();
    }

    private IEnumerator ShowPanel(float time){
        panel.SetActive(true);
        yield return new WaitForSeconds(time);
        panel.SetActive(false);
    }

    private void ResizePanel(int amountOfPlayers){
        Vector2 ogSize = panel.GetComponent<RectTransform>().sizeDelta;
        // The height grows by 162.5 units per player over a base of 325; four players give 325 +
        // 650 = 975.
        ogSize.y = 325 + 162.5f * amountOfPlayers;
        panel.GetComponent<RectTransform>().sizeDelta = ogSize;
    }

    void setPositionOrder()
    {
        int n;
        int deadInBetween = 0;

        // A lastPosition of 7 is mapped to the last index. Any other value must already be a valid
        // index, because it is used to index playersList below.
        lastPosition = lastPosition != 7 ? lastPosition : playersList.Count - 1;

        for(int i = 0; i < playersList.Count; i++){
            // j walks the seats starting just after the last player and wraps once. One
            // subtraction is enough because i and lastPosition are both below Count. With 4
            // players and last 1, j runs 2, 3, 0, 1.
            int j = (i + lastPosition + 1);
            if( j > playersList.Count - 1){
                j = j - playersList.Count;
            }

            PlayerInBanner nextPlayer;
            if(lastPosition == 7)
                nextPlayer = playersList[i];
            else
                nextPlayer = playersList[j];

            // Dead players get no number and are counted, so the seats after them close the gap.
            if(nextPlayer.Dead.activeInHierarchy){
                nextPlayer.positionText.text = string.Empty;
                deadInBetween++;
                continue;
            }

            // With two players, the seat number is shown instead of the round order.
            if(playersList.Count == 2){
                nextPlayer.positionText.text = "°" + (nextPlayer.position + 1);

                continue;
            }

            if(lastPosition == 7){
                n = nextPlayer.position - deadInBetween + 1;
            }else{
                // With 4 living players and last 1, seats 2, 3, 0, 1 give n = 1, 2, -1, 0, and the
                // wrap below turns -1 and 0 into 3 and 4.
                n = nextPlayer.position - lastPosition - deadInBetween;
            }

            if( n < 1){
                n +=  playersList.Count;
            }

            nextPlayer.positionText.text = "°" + n;
        }
        // Moves the last player's entry to the end of the container, so it is laid out after the
        // others.
        playersList[lastPosition].transform.SetAsLastSibling();
        StartCoroutine(PanelAnimation());
    }

    public void ShowPanel(){
        StartCoroutine(PanelAnimation());
    }

    private IEnumerator PanelAnimation(){
        this.animator.SetBool("Show", true);
        yield return new WaitForSeconds(4f);
        this.animator.SetBool("Show", false);
    }

    public void ShowOrderPanel(){
        this.animator.SetBool("Show", true);
        this.showOrderPanelButton.gameObject.SetActive(false);
    }

    public void HideOrderPanel(){
        this.animator.SetBool("Show", false);
        StartCoroutine(WaitForPanelHide());
        this.hideOrderPanelButton.gameObject.SetActive(false);
    }

    private IEnumerator WaitForPanelHide(){
        yield return new WaitForSeconds(0.8f);
    }
}
