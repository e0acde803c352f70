/*
 * Drives the pre-game menu and matchmaking over Photon Bolt. The client reads the session list and
 * joins a random open match of the same game version; if none turns up within a random wait, it
 * shuts down and restarts as a server hosting its own match. Connection failures reload this
 * scene, and static flags decide whether the search resumes on its own. It also loads and saves
 * the player's name, score and login key, and shows the nickname, score and leaderboard.
 */
using Bolt;
using Bolt.Matchmaking;
using Bolt.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UdpKit;
using UdpKit.platform.photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class Menu : GlobalEventListener {

    public static Menu ST;

    public static string playerName;
    public static int allTimeScore;

    public static bool autoPlay;

    public TMP_Text textOnlineCounter;
    public TMP_Text textSearching;
    public TMP_Text textScore;
    public TMP_Text textVerified;
    public TMP_Text textLeaderboard;
    public TMP_InputField inputNickname;

    public GameObject uiPlayMode;

    public Texture2D cursorTexture;

    /// <summary>
    /// These statics survive the scene reloads used to recover from failures. connectionFailed
    /// blocks the server restart on shutdown and picks the message that Start shows.
    /// </summary>
    static bool connectionFailed;
    static bool isLoaded;

    /// <summary>
    /// Start of the current search in unscaled time, or float.MaxValue when there is no time cap.
    /// </summary>
    static float totalWaitTime;

    int playersOnline;
    bool readyToPlay;
    bool startDone;
    bool clientStarted;

    Coroutine timerRoutine;
    Coroutine restartRoutine;

    static readonly int gameVersion = 1;
    /// <summary>
    /// Hosts already tried. The list is kept across reloads so a match that failed is not picked
    /// again.
    /// </summary>
    static List<string> blackList = new List<string>();

    /// <summary>
    /// Maps a fixed set of four exact names to display labels; any other name gives null.
    /// </summary>
    public static string VerifyName(string name) {
        switch (name) {
            case "VERIFY_KEY_1": return "verified one";
            case "VERIFY_KEY_2": return "verified two";
            case "VERIFY_KEY_3": return "verified three";
            case "VERIFY_KEY_4": return "verified four";
        }
        return null;
    }

    private float lastJoinTime = -5f;

    public void ReloadLeaderboard() {
        Login.ST.UpdateLeaderboard();
    }

    public void FacebookClicked() {
        Application.OpenURL("https://www.game-page.example/");
    }

    public void ClearName() {
        inputNickname.text = playerName = "";
        inputNickname.gameObject.SetActive(true);
        textVerified.gameObject.SetActive(false);
    }

    /// <summary>
    /// A matching name replaces the input field with its label, and ClearName switches back.
    /// </summary>
    public void NickChanged() {
        string name = VerifyName(inputNickname.text);
        if (!string.IsNullOrEmpty(name)) {
            inputNickname.gameObject.SetActive(false);
            textVerified.gameObject.SetActive(true);
            textVerified.SetText(name);
        }
    }

    /// <summary>
    /// The file holds three lines: name, all-time score and login key. The last line may be
    /// missing.
    /// </summary>
    public static void Load() {
        if (!File.Exists(Application.persistentDataPath + "/save.ini")) return;
        StreamReader inp_stm = File.OpenText(Application.persistentDataPath + "/save.ini");
        if (inp_stm != null) {
            playerName = inp_stm.ReadLine();
            allTimeScore = int.Parse(inp_stm.ReadLine());
            if (!inp_stm.EndOfStream) Login.loginKey = inp_stm.ReadLine();
            inp_stm.Close();
        }
    }

    public static void Save() {
        StreamWriter stm = File.CreateText(Application.persistentDataPath + "/save.ini");
        stm.WriteLine(playerName);
        stm.WriteLine(allTimeScore.ToString());
        stm.WriteLine(Login.loginKey);
        stm.Close();
    }

    public void CloseClick() {
        Application.Quit();
    }

    /// <summary>
    /// Start and session-creation failures reload without autoPlay, so the player must press play
    /// again. The connect failures below set autoPlay so the search resumes.
    /// </summary>
    public override void BoltStartFailed() {
        connectionFailed = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) {
        connectionFailed = true;
        autoPlay = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) {
        connectionFailed = true;
        autoPlay = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void SessionConnectFailed(UdpSession session, IProtocolToken token) {
        connectionFailed = true;
        autoPlay = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void SessionCreationFailed(UdpSession session) {
        connectionFailed = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    /// <summary>
    /// Ignored while a search is running. If the client is already up, the fallback and restart
    /// timers start here and the current list is tried at once; otherwise BoltStartDone starts
    /// them.
    /// </summary>
    public void PlayClicked() {
        if (readyToPlay) return;
        readyToPlay = true;
        if (!clientStarted) {
            BoltLauncher.StartClient(-1);
            clientStarted = true;
        }
        if (startDone && BoltNetwork.IsClient) {
            timerRoutine = StartCoroutine(ShutdownAndStartServer());
            restartRoutine = StartCoroutine(RestartClient());
            TryJoinSession(BoltNetwork.SessionList);
        }
        uiPlayMode.SetActive(false);
        textSearching.transform.parent.gameObject.SetActive(true);

        string pName = playerName;

        playerName  = inputNickname.text;
        // An empty nickname becomes a random one with a four-digit number.
        if (string.IsNullOrEmpty(playerName)) playerName = string.Format("Berry{0}", UnityEngine.Random.Range(1000, 10000));

        // The name is sent to PlayFab only when it changed.
        if (pName != playerName) Login.ST.UpdateName();

        Save();
        // Starts the 30 to 40 second cap that ShutdownAndStartServer uses.
        totalWaitTime = Time.unscaledTime;
    }

    public override void BoltStartBegin() {
        // The room property token must be registered before sessions are created or updated with
        // it.
        BoltNetwork.RegisterTokenClass<PhotonRoomProperties>();
    }

    public static void SealMatch(bool hide = false) {
        BoltMatchmaking.UpdateSession(new PhotonRoomProperties() {
            IsOpen = false, IsVisible = !hide
        });
    }

    public override void BoltStartDone() {
        if (!BoltNetwork.IsRunning) return;
        startDone = true;
        if (BoltNetwork.IsServer) {
            // A new GUID gives each hosted session its own name, and gameVersion is the value
            // TryJoinSession compares.
            string matchName = System.Guid.NewGuid().ToString();
            BoltMatchmaking.CreateSession(matchName, new PhotonRoomProperties { IsOpen = true, IsVisible = true,
                ["gameVersion"] = gameVersion
            }, "Game");
        }
        if (BoltNetwork.IsClient) {
            textOnlineCounter.SetText("PLAYERS ONLINE: <color=#A43541>0</color>");
            if (readyToPlay) {
                timerRoutine = StartCoroutine(ShutdownAndStartServer());
                restartRoutine = StartCoroutine(RestartClient());
                uiPlayMode.SetActive(false);
                textSearching.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    public override void BoltShutdownBegin(AddCallback registerDoneCallback) {
        registerDoneCallback(() => {
            // Every shutdown without a recorded failure is followed by starting a server. This is
            // how ShutdownAndStartServer and F12 turn this client into a host.
            if (!connectionFailed) BoltLauncher.StartServer(-1);
        });
    }

    static IEnumerator ShutdownAndStartServer() {
        // Waits 7 to 14 seconds, cut short so the whole search stays within 30 to 40 seconds. For
        // example, after 25 seconds of searching, the second term is 5 to 15. When totalWaitTime
        // is float.MaxValue, the second term is huge and the first one wins.
        float waitTime = Mathf.Min(UnityEngine.Random.Range(7f, 14f), UnityEngine.Random.Range(30f, 40f) - (Time.unscaledTime - totalWaitTime));
        yield return new WaitForSecondsRealtime(waitTime);
        BoltNetwork.ShutdownImmediate();
    }

    IEnumerator RestartClient() {
        // After 20 seconds this reloads the menu scene, and setting connectionFailed stops the
        // shutdown from starting a server.
        yield return new WaitForSecondsRealtime(20f);
        connectionFailed = true;
        BoltNetwork.ShutdownImmediate();
        SceneManager.LoadScene("Pre Game");
    }

    public override void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) {
        // A connection that is in progress must not be cut by the server fallback timer.
        if (timerRoutine != null) {
            StopCoroutine(timerRoutine);
            timerRoutine = null;
        }
    }

    void TryJoinSession(Map<Guid, UdpSession> sessionList) {
        playersOnline = 0;
        List<UdpSession> validSessions = new List<UdpSession>();
        foreach (var session in sessionList) {
            UdpSession netSession = session.Value;
            if (netSession.Source == UdpSessionSource.Photon) {
                var photonSession = netSession as PhotonSession;
                int connections = netSession.ConnectionsCurrent;
                playersOnline += connections;
                if (readyToPlay) {
                    // A session qualifies when its game version matches, it is open, it has fewer
                    // than 4 connections and its host is not blacklisted.
                    if ((int)photonSession.Properties["gameVersion"] == gameVersion &&
                        photonSession.IsOpen &&
                        connections < 4 && !blackList.Contains(netSession.HostName)) {
                        validSessions.Add(netSession);
                    }
                }
            }
        }
        if (readyToPlay && validSessions.Count > 0) {
            UdpSession matchToJoin = validSessions[UnityEngine.Random.Range(0, validSessions.Count)];
            if (timerRoutine != null) {
                StopCoroutine(timerRoutine);
                timerRoutine = null;
            }
            // Blacklisting before connecting means a refused or failed host is skipped after the
            // reload. Clearing readyToPlay stops later list updates from starting a second
            // connection.
            blackList.Add(matchToJoin.HostName);
            readyToPlay = false;
            BoltNetwork.Connect(matchToJoin);
        }
        if (playersOnline > 0)
            textOnlineCounter.SetText(string.Format("PLAYERS ONLINE: <color=#35A441>{0}</color>", playersOnline));
        else
            textOnlineCounter.SetText("PLAYERS ONLINE: <color=#A43541>0</color>");
    }

    public override void SessionListUpdated(Map<Guid, UdpSession> sessionList) {
        TryJoinSession(sessionList);
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) CloseClick();
        // F12 skips the wait: with the timer stopped, the shutdown goes straight to hosting
        // through BoltShutdownBegin.
        if (Input.GetKeyDown(KeyCode.F12)) {
            if (timerRoutine != null) {
                StopCoroutine(timerRoutine);
                timerRoutine = null;
            }
            BoltNetwork.ShutdownImmediate();
        }
    }

    /// <summary>
    /// Reports true to action if the ping finishes within 10 seconds of unscaled time, and false
    /// otherwise.
    /// </summary>
    IEnumerator checkInternetConnection(Action<bool> action) {
        Ping ping = new Ping("ns.exitgames.com");
        float startTime = Time.unscaledTime;
        while (!ping.isDone && (Time.unscaledTime - startTime) < 10f) {
            yield return null;
        }
        action(ping.isDone);
    }

    void Start() {
        ST = this;

        Application.targetFrameRate = 60;
        
        BoltLauncher.SetUdpPlatform(new PhotonPlatform());

        Cursor.SetCursor(cursorTexture, new Vector2(cursorTexture.width * 0.1f, cursorTexture.height * 0.1f), CursorMode.ForceSoftware);

        // Start runs on every load of this scene, but the save file is read only once per run.
        if (!isLoaded) {
            Load();
            isLoaded = true;
        }

        if (!connectionFailed) Login.ST.UpdateLeaderboard();

        // Without autoPlay there is no cap (float.MaxValue). autoPlay without a failure starts the
        // cap now, while autoPlay after a failed connect keeps the earlier start, so retries share
        // one cap.
        if (!autoPlay || !connectionFailed) totalWaitTime = float.MaxValue;
        if (autoPlay && !connectionFailed) totalWaitTime = Time.unscaledTime;

        // The client is not restarted after a failure that did not set autoPlay.
        if (!connectionFailed || autoPlay) {
            BoltLauncher.StartClient(-1);
            clientStarted = true;
        }

        if (connectionFailed) {
            textOnlineCounter.SetText(autoPlay ? "Conexão recusada, buscando outra partida." : "A conexão falhou, tente novamente.");
            connectionFailed = false;
        }

        // autoPlay is used up here: the search resumes once, as if play had been pressed.
        if (autoPlay) {
            readyToPlay = true;
            autoPlay = false;
        }

        if (string.IsNullOrEmpty(playerName)) playerName = string.Format("Berry{0}", UnityEngine.Random.Range(1000, 9999));
        inputNickname.text = playerName;
        textScore.SetText(allTimeScore.ToString());
        textScore.transform.parent.gameObject.SetActive(allTimeScore > 0);
    }
}
