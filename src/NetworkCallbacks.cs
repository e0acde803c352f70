/*
 * A global Bolt listener that feeds server time and kill events into GameController and spawns the
 * local player when a match scene loads. It returns to the menu scene when the match is quit or
 * the server connection drops.
 */
using Bolt;
using UnityEngine;
using UnityEngine.SceneManagement;

[BoltGlobalBehaviour]
public class NetworkCallbacks : GlobalEventListener {
    public override void OnEvent(ServerSyncEvent evnt) {
        GameController.UpdateMatchTime(evnt.TimeRemaining);
    }

    public override void OnEvent(PlayerKill evnt) {
        // Kills are credited by matching the event's name to the local player name.
        if (evnt.Name == Menu.playerName) {
            GameController.currentScore++;
            GameController.myPlayer?.UpdateScore();
        }
    }

    public override void SceneLoadLocalDone(string map) {
        GameController.SpawnMyself(2f);
        if (BoltNetwork.IsClient) GameHUD.ST.DoneWaiting();
    }

    public static void QuitMatch(bool force = false) {
        // Once the match has ended, this does nothing unless forced.
        if (!GameController.gameRunning && !force) return;
        if (GameController.myPlayer != null) BoltNetwork.Destroy(GameController.myPlayer.gameObject);
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void Disconnected(BoltConnection connection) {
        // Only losing the server connection ends the match here.
        if (connection == BoltNetwork.Server) QuitMatch();
    }
}
