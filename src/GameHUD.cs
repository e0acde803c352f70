/*
 * Holds the in-match HUD (quit button, waiting overlay and match clock), which other classes reach
 * through the static ST.
 */
using Bolt;
using TMPro;
using UnityEngine;

public class GameHUD : MonoBehaviour {

    public static GameHUD ST;

    public GameObject objWaiting;
    public TMP_Text textTime;

    public void QuitClicked() {
        NetworkCallbacks.QuitMatch();
    }

    public void DoneWaiting() {
        objWaiting.SetActive(false);
    }

    public void UpdateTime() {
        int time = GameController.remainingTime;
        // Shows minutes and seconds; for example, 125 becomes 02:05.
        textTime.SetText(string.Format("{0:D2}:{1:D2}", time / 60, time % 60));
    }

    private void Awake() {
        ST = this;
    }
}
