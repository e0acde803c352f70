/*
 * End-of-match screen. Show runs PerformTransition on GameController.ST because this object is
 * activated only at the end of the transition. The camera glides to postCam over three unscaled
 * seconds. Then the leaderboard is filled, the panel shown and every player model reparented here,
 * and five seconds later the network shuts down. CloseClicked instead quits immediately, passing
 * rematch to Menu.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PostGame : MonoBehaviour
{
	[System.Serializable]
	public struct LBEntry
	{
		public TMP_Text name;
		public TMP_Text score;
	}

	public GameObject postCam;
	public LBEntry[] lbEntries;

	public void CloseClicked(bool rematch)
	{
		Menu.autoPlay = rematch;
		NetworkCallbacks.QuitMatch(true);
	}

	IEnumerator PerformTransition()
	{
		Menu.SealMatch(true);
		float stime = Time.unscaledTime;
		GameObject myCam = Camera.main.gameObject;
		Vector3 tpos = myCam.transform.position;
		Quaternion trot = myCam.transform.rotation;
		bool done = false;
		while (!done)
		{
			float f = (Time.unscaledTime - stime) / 3f;
			if (f > 1f)
			{
				f = 1f;
				done = true;

				GenerateLB();
				gameObject.SetActive(true);
				GameController.myPlayer.myModel.SetParent(transform);
				foreach (Player p in GameController.otherPlayers)
				{
					p.myModel.SetParent(transform);
				}
			}

			myCam.transform.position = Vector3.Lerp(tpos, postCam.transform.position, f);
			myCam.transform.rotation = Quaternion.Lerp(trot, postCam.transform.rotation, f);

			yield return null;
		}

		yield return new WaitForSecondsRealtime(5f);
		BoltNetwork.ShutdownImmediate();
	}

	void GenerateLB()
	{
		List<Player> players = new List<Player>(GameController.otherPlayers.Count + 1);
		players.Add(GameController.myPlayer);
		foreach (var p in GameController.otherPlayers)
		{
			players.Add(p);
		}

		// Selection by highest score: each pass removes the top player, so lbEntries needs one row
		// per player. Ties go to the earlier player, which puts the local player first.
		for (int i = 0; players.Count > 0; i++)
		{
			// Starting at -1 lets a score of 0 still be picked.
			int highScore = -1;
			int highest = 0;
			for (int t = 0; t < players.Count; t++)
			{
				if (players[t].state.PlayerScore > highScore)
				{
					highest = t;
					highScore = players[t].state.PlayerScore;
				}
			}
			lbEntries[i].name.SetText(players[highest].state.PlayerName);
			lbEntries[i].score.SetText(players[highest].state.PlayerScore.ToString());
			// Colours come from the local player's playerColors array, indexed by each player's
			// colour id.
			Color c = GameController.myPlayer.playerColors[players[highest].state.PlayerColor].color;
			lbEntries[i].name.color = c;
			lbEntries[i].score.color = c;
			string vName = Menu.VerifyName(players[highest].state.PlayerName);
			if (!string.IsNullOrEmpty(vName))
			{
				lbEntries[i].name.SetText(vName);
				lbEntries[i].name.color = lbEntries[i].score.color = Color.white;
				lbEntries[i].name.fontStyle = FontStyles.Bold | FontStyles.Italic | FontStyles.UpperCase;
			}
			players.RemoveAt(highest);
		}
	}

	public void Show()
	{
		GameController.ST.StartCoroutine(PerformTransition());
	}
}
