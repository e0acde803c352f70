/*
 * Plays hosted matches through the base class's text commands and checks game rules from outside:
 * the clock and session sealing, movement and aim, hits and knock-back, falls from the arena,
 * respawn, scoring, the post-game board and leaving. Most tests start with Hosted, and Enemy
 * places rival players at offsets from the local one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UdpKit.platform.photon;
using UnityEngine;
using Xunit;

public class MatchTests : GameTest
{
	[Fact]
	public void MatchTimerCountsDownSealsAndEndsWithTheScoreSaved()
	{
		Hosted();
		Assert.False(GameHUD.ST.objWaiting.activeSelf);
		Assert.Equal("02:00", GameHUD.ST.textTime.text);
		var own = (PhotonSession)BoltNetwork.SessionList.Values.Single();
		// The session is still joinable 58 s into the two-minute clock, and by 62 s it is sealed:
		// closed but still listed.
		Do("wait 58");
		Assert.True(own.IsOpen);
		Do("wait 4");
		Assert.False(own.IsOpen);
		Assert.True(own.IsVisible);
		// 58 + 4 + 60 s runs past the 120 s clock, so it reads 00:00; the post-game screen then
		// unlists the session and saves the one point that the kill command gave Bob.
		Do("kill Bob", "wait 60");
		Assert.Equal("00:00", GameHUD.ST.textTime.text);
		Assert.False(GameController.gameRunning);
		Do("wait 3.1");
		Assert.True(GameController.ST.postGame.gameObject.activeSelf);
		Assert.False(own.IsVisible);
		Assert.Equal(1, Menu.allTimeScore);
		Assert.StartsWith("Bob\n1\n", Saved);
	}

	[Fact]
	public void OwnPlayerMovesFacesSwitchesItemAndAttacks()
	{
		Hosted();
		Vector2 start = Me.transform.position;
		// Half a second of full input moves the player 1.5 units, which is 3 units per second; the
		// camera's x tracks 0.4 of the player's x.
		Do("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
		Assert.Equal(start.x + 1.5f, Me.transform.position.x, 2);
		Assert.Equal(270f, Me.transform.Find("Holder").eulerAngles.z, 1);
		Assert.Equal(Me.transform.position.x * 0.4f, Camera.main.transform.position.x, 2);
		Do("key Alpha2", "wait 0.6");
		Assert.Equal(2, Me.state.ItemId);
		Assert.True(Me.weaponRanged.activeSelf);
		Do("fire");
		Assert.Equal(1, Me.state.AttackId);
	}

	[Fact]
	public void AimFollowsTheNearestPlayerOrTheStick()
	{
		Hosted();
		Enemy(3f, 0f, "Far");
		Vector2 near = Enemy(0f, 1.5f, "Near").transform.position;
		// Without the stick, firing aims at the nearer player (1.5 units up beats 3 units right);
		// with the stick on, the aim is 5 units along the stick.
		Do("fire", "wait 1");
		Assert.Equal(near, (Vector2)Me.state.AttackTarget);
		Vector2 me = Me.transform.position;
		Do("joystick on", "axis Target H 1", "fire");
		Assert.Equal(me + new Vector2(5f, 0f), (Vector2)Me.state.AttackTarget);
	}

	[Theory]
	[InlineData(0, 1f)]
	[InlineData(3, 1f)]
	[InlineData(2, 2f)]
	public void RemoteAttackHitsStunsAndPushesTheLocalPlayer(int item, float distance)
	{
		Hosted();
		Enemy(distance, 0f);
		Vector2 before = Me.transform.position;
		// The hit comes from an enemy on my right, so the push must be leftward; items 0 and 3 are
		// tried at 1 unit and item 2 at 2 units.
		Do(FormattableString.Invariant($"attack {item} {before.x} {before.y}"));
		Until(() => Me.state.PlayerStunned, 2f);
		Assert.True(Me.state.PlayerResistance < 100f);
		Do("wait 1");
		Assert.True(Me.transform.position.x < before.x - 0.1f);
		Assert.True(Me.myResistance.color.b < 1f);
	}

	[Fact]
	public void AHitDuringTheMeleeLungeEndsItsImmunityToPellets()
	{
		Hosted();
		Enemy(1f, 0f);
		Do("key Alpha3", "wait 0.6", "fire");
		Vector2 me = Me.transform.position;
		// Item 3 and then fire starts the lunge; a melee hit stuns within half a second, and once
		// the stun ends a pellet shot (item 2) must lower resistance again.
		Do(FormattableString.Invariant($"attack 0 {me.x} {me.y}"));
		Until(() => Me.state.PlayerStunned, 0.5f);
		Until(() => !Me.state.PlayerStunned, 3f);
		float resistance = Me.state.PlayerResistance;
		me = Me.transform.position;
		Do(FormattableString.Invariant($"attack 2 {me.x} {me.y}"));
		Until(() => Me.state.PlayerResistance < resistance, 2f);
	}

	[Fact]
	public void KnockedOffTheArenaCreditsTheAttackerAndRespawns()
	{
		Hosted();
		Player knocked = Me;
		Me.transform.position = new Vector3(7.5f, 0f, 0f);
		Enemy(-1f, 0f);
		// At x = 7.5 the hit knocks me off the arena; a respawn creates a new Player object, hence
		// the comparison of references.
		Do("attack 0 7.5 0");
		Until(() => BoltCloud.sent.OfType<PlayerKill>().Any(), 2f);
		Assert.Equal("Rival", BoltCloud.sent.OfType<PlayerKill>().Single().Name);
		Until(() => Me != null && Me != knocked, 6f);
	}

	[Fact]
	public void RespawnsAtTheCentreWhenTheSpawnAreaIsFull()
	{
		Hosted();
		new GameObject("Crowd").AddComponent<CircleCollider2D>().radius = 20f;
		Player fallen = Me;
		Me.transform.position = new Vector3(12f, 0f, 0f);
		// No spawn point is free inside the 20-unit collider; Until runs on a worker with a 20 s
		// wall-clock cap, so an endless search fails the test instead of stalling it.
		Assert.True(Task.Run(() => Until(() => Me != null && Me != fallen, 6f)).Wait(20000), "the spawn search hangs");
		Assert.Equal(Vector2.zero, (Vector2)Me.transform.position);
	}

	[Fact]
	public void FallingAloneLosesAPointOrGivesOneToEachOtherPlayer()
	{
		Hosted();
		Enemy(1f, 1f);
		Do("kill Bob");
		// With one point, a fall with no attacker costs that point and sends nothing; at zero
		// points, the next such fall sends a kill for the other player.
		Assert.Equal(1, Me.state.PlayerScore);
		Me.transform.position = new Vector3(12f, 0f, 0f);
		Until(() => Me == null, 1f);
		Assert.Equal(0, GameController.currentScore);
		Assert.Empty(BoltCloud.sent);
		Until(() => Me != null, 6f);
		Me.transform.position = new Vector3(12f, 0f, 0f);
		Until(() => Me == null, 1f);
		Assert.Equal("Rival", BoltCloud.sent.OfType<PlayerKill>().Single().Name);
	}

	[Fact]
	public void PostGameRanksByScoreAndRematchSearchesAgain()
	{
		Hosted();
		Enemy(2f, 0f).state.PlayerScore = 3;
		Enemy(-2f, 0f, "VERIFY_KEY_3");
		Do("kill Bob", "key P", "wait 3.5");
		PostGame post = GameController.ST.postGame;
		Assert.True(post.gameObject.activeSelf);
		// Rows sort by score (3, 1, 0), and the unused fourth row stays blank.
		Assert.Equal(new[] { "Rival", "Bob", "verified three", "" }, post.lbEntries.Select(e => e.name.text));
		Assert.Equal(new[] { "3", "1", "0", "" }, post.lbEntries.Select(e => e.score.text));
		Assert.Equal(FontStyles.Bold | FontStyles.Italic | FontStyles.UpperCase, post.lbEntries[2].name.fontStyle);
		Do("click Rematch", "wait 0.1");
		Assert.Equal("Pre Game", Engine.scene);
		Assert.True(Menu.ST.textSearching.gameObject.activeInHierarchy);
	}

	[Fact]
	public void QuitTheServerLeavingOrTheLastClientLeavingReturnsToTheMenu()
	{
		Hosted();
		Do("click Quit", "wait 0.1");
		Assert.Equal("Pre Game", Engine.scene);

		Do("session 1 1 open", "click Play", "wait 2");
		Assert.NotNull(BoltNetwork.Server);
		Do("leave", "wait 0.1");
		Assert.Equal("Pre Game", Engine.scene);

		Host();
		Do("leave", "wait 0.1");
		Assert.Equal("Pre Game", Engine.scene);
	}
}
