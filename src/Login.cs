/*
 * Keeps one persistent PlayFab session across scenes. After a short delay it logs in with a stored
 * or freshly generated custom ID, retries on every failure, and then loads the leaderboard.
 * SubmitScore, UpdateName and UpdateLeaderboard do nothing until that login has succeeded, and the
 * key itself is persisted through Menu.Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using System.Security.Cryptography;
using UnityEngine;

public class Login : MonoBehaviour {

    /// <summary>
    /// Custom ID used for login; Menu.Load reads it from the save file and Menu.Save writes it.
    /// </summary>
    public static string loginKey;

    public static Login ST;

    bool isLogged;

    string playfabID;

    IEnumerator LoginAfterDelay() {

        yield return new WaitForSecondsRealtime(1f);

        if (string.IsNullOrEmpty(loginKey)) loginKey = CryptoStringRandom(16);

        var request = new LoginWithCustomIDRequest {
            CustomId = loginKey, CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams() {
                GetUserAccountInfo = true
            },
        };
        PlayFabClientAPI.LoginWithCustomID(request, (result) => {
            isLogged = true;
            // Saving here writes a newly generated loginKey so later sessions reuse the same
            // account.
            Menu.Save();
            UpdateLeaderboard();
            playfabID = result.InfoResultPayload.AccountInfo.PlayFabId;
            // New accounts get the current Menu.playerName as their display name.
            if (result.NewlyCreated) UpdateName();
        }, (error) =>
        {
            // Each failure retries after another one-second wait, with no limit.
            StartCoroutine(LoginAfterDelay());
        });
    }

    public void SubmitScore() {
        // Posts the cumulative allTimeScore, not the current match score.
        if (!isLogged) return;
        var request = new UpdatePlayerStatisticsRequest {
            Statistics = new List<StatisticUpdate> {
                new StatisticUpdate {
                    StatisticName = "leaderboard",
                    Value = Menu.allTimeScore
                }
            }
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, (result) => { }, (error) =>
        {
            
        });
    }

    public void UpdateName()
    {
        if (!isLogged) return;
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest {
            DisplayName = Menu.playerName
        }, (result) => { }, (error) =>
        {

        });
    }

    public void UpdateLeaderboard() {
        if (!isLogged) return;

        Menu.ST.textLeaderboard.SetText(". carregando .");
        var request = new GetLeaderboardRequest {
            StatisticName = "leaderboard",
            MaxResultsCount = 100,
            StartPosition = 0
        };
        PlayFabClientAPI.GetLeaderboard(request, (result) => {
            string txt = "";
            int count = result.Leaderboard.Count;
            for (int i = 0; i < count; i++) {
                // Names that match a verification key show the mapped label in italics; all other
                // names show the raw display name.
                string name = Menu.VerifyName(result.Leaderboard[i].DisplayName);
                if (string.IsNullOrEmpty(name)) name = result.Leaderboard[i].DisplayName;
                else name = "<i>" + name + "</i>";
                string str = "{0}º {1} {2}\n";
                // The local player's row is highlighted. Position is zero-based, so the first row
                // prints 1.
                if (result.Leaderboard[i].PlayFabId == playfabID) str = "<color=yellow>{0}º {1} {2}\n</color>";
                txt += string.Format(str, result.Leaderboard[i].Position + 1, name, result.Leaderboard[i].StatValue);
            }
            Menu.ST.textLeaderboard.SetText(txt);
        }, (error) => {
            Debug.Log(error.ErrorMessage);
        });
    }

    private string CryptoStringRandom(int length) {
        char[] charList = new char[length];
        byte[] random = new byte[length];
        RandomNumberGenerator rng = new RNGCryptoServiceProvider();
        rng.GetBytes(random);

        for (int i = 0; i < length; i++) {
            // Scales each byte into the 36-character set. Byte 0 picks index 0, and byte 255 gives
            // 35.96, so index 35, which keeps the index in range.
            charList[i] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[(int)((random[i] / 255f) * 0.999f * "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Length)];
        }

        return new String(charList);
    }

    void Start() {
        StartCoroutine(LoginAfterDelay());
    }

    private void Awake() {
        // Any later instance destroys itself, so ST stays the first one.
        if (ST != null) {
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        ST = this;
    }
}
