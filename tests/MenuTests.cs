/*
 * Checks the menu scene: the saved profile, nickname verification and default names, the
 * leaderboard, which sessions get joined, hosting when none fits, refused connections, and the
 * quit and link buttons. Session commands add listed sessions whose first value counts toward the
 * online total.
 */
using System.Linq;
using UdpKit.platform.photon;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void MenuStartShowsTheSavedProfileAndCountsPlayersOnline()
	{
		// The save holds the name, the all-time score and the key, one per line, and loading it
		// leaves the file unchanged.
		Start("Ann\n7\nKEY7\n");
		Assert.Equal("Ann", Menu.ST.inputNickname.text);
		Assert.Equal("7", Menu.ST.textScore.text);
		Assert.True(Menu.ST.textScore.transform.parent.gameObject.activeSelf);
		Do("wait 2", "session 3 1 open");
		Assert.True(BoltNetwork.IsClient);
		Assert.Equal("PLAYERS ONLINE: <color=#35A441>3</color>", Menu.ST.textOnlineCounter.text);
		Assert.Equal("Ann\n7\nKEY7\n", Saved);
	}

	[Fact]
	public void NicknameIsVerifiedClearedAndNamedOnPlay()
	{
		Start();
		Do("type VERIFY_KEY_2");
		Assert.Equal("verified two", Menu.ST.textVerified.text);
		Assert.True(Menu.ST.textVerified.gameObject.activeSelf);
		Assert.False(Menu.ST.inputNickname.gameObject.activeSelf);
		Do("click Clear", "wait 2");
		Assert.True(Menu.ST.inputNickname.gameObject.activeSelf);
		Assert.Equal("", Menu.ST.inputNickname.text);
		Do("click Play");
		// Playing with an empty nickname picks Berry plus four digits and saves that name with
		// score 0; once its score is submitted, the leaderboard lists it highlighted.
		Assert.Matches(@"^Berry\d{4}$", Menu.playerName);
		Assert.StartsWith(Menu.playerName + "\n0\n", Saved);
		Login.ST.SubmitScore();
		Do("click Reload", "wait 0.1");
		Assert.Equal($"<color=yellow>1º {Menu.playerName} 0\n</color>", Menu.ST.textLeaderboard.text);
	}

	[Fact]
	public void LeaderboardShowsTheNewAccountWithTheSubmittedScore()
	{
		Start();
		Do("type Zed", "click Play", "wait 2", "click Reload");
		Assert.Equal(". carregando .", Menu.ST.textLeaderboard.text);
		Host();
		Do("kill Zed", "key P", "wait 9", "click Rematch", "wait 1");
		Assert.Equal("<color=yellow>1º Zed 1\n</color>", Menu.ST.textLeaderboard.text);
	}

	[Fact]
	public void JoinsOnlyAValidSession()
	{
		Start();
		Do("wait 0.1", "session 1 2 open", "session 1 1 closed", "session 4 1 open");
		// 1 + 1 + 4 = 6 players online; none of these three sessions is joined, so Play leaves
		// this same menu in Pre Game until a further session arrives.
		Assert.Equal("PLAYERS ONLINE: <color=#35A441>6</color>", Menu.ST.textOnlineCounter.text);
		Menu menu = Menu.ST;
		Do("click Play", "wait 1");
		Assert.Same(menu, Menu.ST);
		Assert.Equal("Pre Game", Engine.scene);
		Do("session 2 1 open", "wait 1");
		Assert.Equal("Game", Engine.scene);
		Assert.Equal(3, BoltNetwork.SessionList.Values.Single(s => s.HostName == "host-4").ConnectionsCurrent);
	}

	[Fact]
	public void HostsWithin14SecondsWhenNoSessionIsValid()
	{
		Start();
		// With only an unsuitable session listed, the client is still searching at 6.9 s and has
		// hosted by 14.1 s, publishing gameVersion 1.
		Do("session 1 2 open", "click Play", "wait 6.9");
		Assert.True(BoltNetwork.IsClient);
		Do("wait 7.2");
		Assert.True(BoltNetwork.IsServer);
		Assert.Equal("Game", Engine.scene);
		var own = (PhotonSession)BoltNetwork.SessionList.Values.Last();
		Assert.Equal(1, own.Properties["gameVersion"]);
		Assert.True(own.IsOpen);
	}

	[Fact]
	public void F12HostsAtOnce()
	{
		Start();
		Do("click Play", "wait 0.1", "key F12", "wait 0.1");
		Assert.True(BoltNetwork.IsServer);
		Assert.Equal("Game", Engine.scene);
	}

	[Fact]
	public void RefusedOrFailedConnectionsReturnToTheMenuSearchingAndSkipTriedHosts()
	{
		const string refused = "Conexão recusada, buscando outra partida.";
		Start();
		Do("wait 0.1", "click Play", "session 3 1 open", "join");
		// This join is refused, and the menu shows the refusal while it keeps searching in the
		// same scene; a later session whose server leaves reloads the menu with the same message.
		Until(() => Menu.ST != null && Menu.ST.textOnlineCounter.text == refused, 1f);
		((PhotonSession)BoltNetwork.SessionList.Values.Single()).ConnectionsCurrent = 2;
		Menu menu = Menu.ST;
		Do("wait 1");
		Assert.True(Menu.ST.textSearching.gameObject.activeInHierarchy);
		Assert.Same(menu, Menu.ST);
		Assert.Null(BoltNetwork.Server);

		Do("session 2 1 open", "leave");
		Until(() => Menu.ST != null && Menu.ST != menu && Menu.ST.textOnlineCounter.text == refused, 1f);
	}

	[Fact]
	public void EscapeQuitsAndFacebookOpensThePage()
	{
		Start();
		// The link button reports the page it opened.
		Assert.Contains("opened: https://www.game-page.example/", Do("click Facebook"));
		Do("key Escape");
		Assert.True(Application.quitting);
	}
}
