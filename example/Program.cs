// The start: plays the host's part (the scenes, frames, the player's hands and the other machines)
// from commands read one a line; after each it prints the texts that changed and what the game
// logged, opened, sent or quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the game from text commands, one per line. Main resets the engine and prints the menu's
/// first report. Each line then goes to Do, which changes input, the simulated cloud or another
/// machine's player, and returns Report's output. Report uses the shown dictionary to print only
/// texts that differ from the previous report, then empties the cloud's sent list and the opened
/// URL, so each change appears once. Show instead lists every text, every player and each active
/// pooled effect, and changes none of this state.
/// </summary>
public static class Program
{
	/// <summary>
	/// Text last reported for each text component; Start clears it so the first report lists every
	/// text, empty ones included.
	/// </summary>
	static Dictionary<TMP_Text, string> shown = new Dictionary<TMP_Text, string>();
	/// <summary>
	/// Last player made by the enemy command; it stays null until then, so attack before enemy
	/// answers "no enemy".
	/// </summary>
	static Player enemy;

	public static void Main()
	{
		// A fresh engine with its fixed random seed, so that the same commands replay the same match.
		Engine.Reset();
		Console.Write(Start());
		// Quitting is checked before each read, so no further line is read once the game has asked
		// to quit; end of input also ends the loop.
		for (string line; !Application.quitting && (line = Console.ReadLine()) != null;) Console.Write(Do(line));
	}

	public static string Start()
	{
		shown.Clear();
		Scenes.Register();
		SceneManager.LoadScene("Pre Game");
		// The two frames run the menu scene's behaviours before the first report, so that report
		// holds the menu's starting texts.
		Engine.Frame();
		Engine.Frame();
		return Report();
	}

	public static string Do(string line)
	{
		// Words are split on single spaces and w[0] is the command; an empty line gives w[0] ==
		// "", which falls to the unknown-command answer.
		string[] w = line.Trim().Split(' ');
		// Parses word i with the invariant culture, so "0.5" reads the same under any locale; a
		// missing word throws instead of giving a default.
		float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
		string rest = string.Join(" ", w.Skip(1));
		switch (w[0])
		{
			case "wait": Engine.Run(F(1)); break;
			case "type":
				// Writes the whole nickname at once, then calls the menu's handler itself; "type"
				// alone writes an empty name.
				Menu.ST.inputNickname.text = rest;
				Menu.ST.NickChanged();
				break;
			// An unavailable button gives only its error text; otherwise the report follows the
			// handler at once, with no frame run.
			case "click": return Click(rest) ?? Report();
			case "key":
			case "fire":
				// "fire" presses Fire1 and "key Cancel" presses Cancel; one frame then runs so the
				// game sees the press.
				Input.Press(w[0] == "fire" ? "Fire1" : rest);
				Engine.Frame();
				break;
			// The axis name is every word between the command and the last word, which is the
			// value: "axis Mouse X 0.5" sets "Mouse X" to 0.5.
			case "axis": Input.SetAxis(string.Join(" ", w.Skip(1).SkipLast(1)), F(w.Length - 1)); break;
			case "joystick": Input.joysticks = rest == "on" ? new[] { "Gamepad" } : new string[0]; break;
			case "show": return Show();
			// "session 3 2 open" lists a session with 3 players and game version 2; any word but
			// "open" lists it closed.
			case "session": BoltCloud.AddSession(int.Parse(w[1]), int.Parse(w[2]), w[3] == "open"); break;
			case "join": BoltCloud.Join(); break;
			case "leave": BoltCloud.Leave(); break;
			case "enemy":
				enemy = BoltCloud.Spawn<Player>(BoltPrefabs.Player, new Vector3(F(1), F(2), 0f));
				// The name is every word from the fourth on, after the x and y coordinates.
				enemy.state.PlayerName = string.Join(" ", w.Skip(3));
				// The colour is 1 + count % 3, so it is always 1, 2 or 3, never 0: with 0 or 3
				// other players it is 1.
				enemy.state.PlayerColor = 1 + GameController.otherPlayers.Count % 3;
				break;
			case "attack":
				if (enemy == null) return "no enemy\n";
				var target = new Vector2(F(2), F(3));
				enemy.state.ItemId = int.Parse(w[1]);
				enemy.state.AttackTarget = target;
				enemy.state.PlayerFacing = Quaternion.Euler(0f, 0f, AGeometry.AngleBetweenPoints(enemy.transform.position, target) - 90f);
				// AttackId steps 0 to 7 and wraps, so a repeated attack with the same item and
				// target still changes a property, and its callback fires.
				enemy.state.AttackId = (enemy.state.AttackId + 1) % 8;
				break;
			case "kill":
				PlayerKill kill = PlayerKill.Create();
				kill.Name = rest;
				// Receive raises the event on this machine's listeners without adding it to the
				// sent list, so Report prints no "sent" line for it.
				BoltCloud.Receive(kill);
				break;
			case "time":
				ServerSyncEvent sync = ServerSyncEvent.Create();
				sync.TimeRemaining = int.Parse(w[1]);
				BoltCloud.Receive(sync);
				break;
			default: return "unknown command: " + line + "\n";
		}
		return Report();
	}

	// The handler that each scene's button calls, and the behaviour that holds it.
	static readonly Dictionary<string, (Func<MonoBehaviour> owner, Action click)> buttons = new Dictionary<string, (Func<MonoBehaviour>, Action)>
	{
		// Owners are looked up at click time, since each scene brings its own behaviours; the
		// post-game owners use ?. so that a missing controller gives null rather than throwing.
		["Play"] = (() => Menu.ST, () => Menu.ST.PlayClicked()),
		["Clear"] = (() => Menu.ST, () => Menu.ST.ClearName()),
		["Reload"] = (() => Menu.ST, () => Menu.ST.ReloadLeaderboard()),
		["Facebook"] = (() => Menu.ST, () => Menu.ST.FacebookClicked()),
		["Close"] = (() => Menu.ST, () => Menu.ST.CloseClick()),
		["Quit"] = (() => GameHUD.ST, () => GameHUD.ST.QuitClicked()),
		["Rematch"] = (() => GameController.ST?.postGame, () => GameController.ST.postGame.CloseClicked(true)),
		["Leave"] = (() => GameController.ST?.postGame, () => GameController.ST.postGame.CloseClicked(false))
	};

	static string Click(string button)
	{
		MonoBehaviour owner = buttons.TryGetValue(button, out var b) ? b.owner() : null;
		// Unknown names and null owners are refused, and so are owners whose object is inactive,
		// such as the post-game screen before it is shown.
		if (owner == null || !owner.gameObject.activeInHierarchy) return "no button " + button + " here\n";
		b.click();
		return null;
	}

	static string Report()
	{
		var o = new StringBuilder();
		// A text missing from shown is always printed; a known one is printed only when its text
		// changed.
		foreach (TMP_Text t in Object.FindObjectsOfType<TMP_Text>())
			if (!shown.TryGetValue(t, out string s) || s != t.text)
			{
				shown[t] = t.text;
				o.AppendLine(t.gameObject.name + ": " + t.text);
			}
		// Only PlayerKill events are printed, but the whole list is cleared, so no event shows in
		// two reports.
		foreach (Bolt.Event e in BoltCloud.sent)
			if (e is PlayerKill k) o.AppendLine("sent PlayerKill: " + k.Name);
		BoltCloud.sent.Clear();
		if (Application.openedURL != null) o.AppendLine("opened: " + Application.openedURL);
		Application.openedURL = null;
		// Quitting is never reset, but Main's loop stops reading once it is set.
		if (Application.quitting) o.AppendLine("quit");
		return o.ToString();
	}

	static string Show()
	{
		var o = new StringBuilder();
		foreach (TMP_Text t in Object.FindObjectsOfType<TMP_Text>()) o.AppendLine(t.gameObject.name + ": " + t.text);
		// The local player comes first; players not yet made are skipped, so outside a match this
		// may print none.
		foreach (Player p in GameController.otherPlayers.Prepend(GameController.myPlayer).Where(p => p != null))
			o.AppendLine(FormattableString.Invariant($"player {p.state.PlayerName}: x {p.transform.position.x:F2}, y {p.transform.position.y:F2}, item {p.state.ItemId}, score {p.state.PlayerScore}, resistance {p.state.PlayerResistance:F1}, stunned {p.state.PlayerStunned}"));
		// EffectPool.ST is tested on every pass, so a scene without a pool lists no effects; only
		// children whose own flag is active are printed.
		for (int i = 0; EffectPool.ST != null && i < EffectPool.ST.transform.childCount; i++)
		{
			GameObject e = EffectPool.ST.transform.GetChild(i).gameObject;
			if (e.activeSelf) o.AppendLine(FormattableString.Invariant($"effect {e.name}: x {e.transform.position.x:F2}, y {e.transform.position.y:F2}"));
		}
		return o.ToString();
	}
}
