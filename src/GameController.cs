/*
 * Runs one match on this client. It holds the shared match state (remaining time, local score,
 * running flag), counts the clock down locally between server syncs, ends the match once when time
 * runs out, and spawns the local player. Awake resets the statics for each new match, and Start
 * turns the spawn collider into bounds before any spawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour {

    public static GameController ST;

    public static Player myPlayer;
    public static List<Player> otherPlayers = new List<Player>();

    public static int remainingTime;
    public static int currentScore;
    public static bool gameRunning;

    public BoxCollider2D spawnArea;

    public PostGame postGame;

    Bounds spawnBounds;

    static float nextTimeUpdate;

    bool isSealed = false;

    /// <summary>
    /// Resetting nextTimeUpdate makes Update count down one second per second after each sync.
    /// Before the first sync it is float.MaxValue, so there is no local countdown.
    /// </summary>
    public static void UpdateMatchTime(int remaining) {
        remainingTime = remaining;
        nextTimeUpdate = BoltNetwork.Time + 1f;
        GameHUD.ST?.UpdateTime();
    }

    public static void SpawnMyself(float delay) {
        ST.StartCoroutine(ST.SpawnMyselfJob(delay));
    }

    IEnumerator SpawnMyselfJob(float delay) {
        if (gameRunning) yield return new WaitForSeconds(1f);
        Vector2 pos = Vector2.zero;
        float radius = 5f;
        // Picks random points until one has no collider within radius, shrinking radius by 2% per
        // miss. Going from 5 down to 0.2 allows about 160 tries; after that, pos stays at zero.
        while (pos == Vector2.zero && radius >= 0.2f) {
            pos = new Vector2(UnityEngine.Random.Range(spawnBounds.min.x, spawnBounds.max.x), UnityEngine.Random.Range(spawnBounds.min.y, spawnBounds.max.y));
            if (Physics2D.OverlapCircle(pos, radius) != null) {
                pos = Vector2.zero;
                radius *= 0.98f;
            }
        }
        if (gameRunning && otherPlayers.Count > 0) {
            EffectPool.ST.PlaceEffect(1, pos, delay-1f);
            GameObject cam = Camera.main.gameObject;
            Vector3 cpos    = cam.transform.position;
            // The camera target lies partway toward the spawn point; for example, a spawn at (10,
            // 10) gives (4, -0.15, -7.25).
            Vector3 ctarg   = new Vector3(Mathf.Lerp(0f, pos.x, 0.4f), Mathf.Lerp(0f, pos.y, 0.85f) - 8.65f, -7.25f);

            float stime = BoltNetwork.Time;

            // With the 2-second delay used on scene load, the spawn effect and the camera move
            // both last one second.
            while (BoltNetwork.Time - stime < delay-1f && gameRunning) {
                cam.transform.position = Vector3.Lerp(cpos, ctarg, (BoltNetwork.Time - stime) / (delay-1f));
                yield return null;
            }
        }
        myPlayer = BoltNetwork.Instantiate(BoltPrefabs.Player, pos, Quaternion.identity).GetComponent<Player>();
    }

    private void Update() {
        if (BoltNetwork.Time > nextTimeUpdate) UpdateMatchTime(Mathf.Max(0, remainingTime - 1));
        if (remainingTime <= 0 || Input.GetKeyDown(KeyCode.P)) {
            // gameRunning makes the end-of-match work happen only once: the post-game screen,
            // adding the score to allTimeScore, saving and submitting.
            if (gameRunning) {
                gameRunning = false;
                postGame.Show();
                Menu.allTimeScore += currentScore;
                Menu.Save();
                Login.ST.SubmitScore();
            }   
        }
        // With under one minute left, the room is closed to new joins but stays visible.
        if (!isSealed && remainingTime < 60) {
            Menu.SealMatch(false);
            isSealed = true;
        }
    }

    void Start() {
        spawnBounds = new Bounds(spawnArea.offset, spawnArea.size);
        // Removing the collider also keeps it out of the OverlapCircle checks during spawning.
        Destroy(spawnArea);
    }

    private void Awake() {
        ST = this;
        remainingTime = int.MaxValue;
        currentScore = 0;
        nextTimeUpdate = float.MaxValue;
        otherPlayers.Clear();
        gameRunning = true;
    }
}
