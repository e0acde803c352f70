// What Bolt generates from this game's state, event and prefab definitions.
using Bolt;
using UnityEngine;

public interface IPlayerState : IState
{
	NetworkTransform PlayerTransform { get; }
	bool PlayerMoving { get; set; }
	float PlayerResistance { get; set; }
	bool PlayerStunned { get; set; }
	int ItemId { get; set; }
	int AttackId { get; set; }
	int PlayerScore { get; set; }
	int PlayerColor { get; set; }
	string PlayerName { get; set; }
	Vector3 AttackTarget { get; set; }
	Quaternion PlayerFacing { get; set; }
}

/// <summary>
/// Every setter goes through Set, so a callback registered under a property's name, such as
/// "PlayerScore", fires on the next frame only when the value really changed. Resistance starts at
/// 100 and facing at the identity rotation; every other field starts at its type's default.
/// </summary>
public class PlayerState : NetworkState, IPlayerState
{
	bool moving, stunned;
	float resistance = 100f;
	int itemId, attackId, score, color;
	string playerName;
	Vector3 attackTarget;
	Quaternion facing = Quaternion.identity;

	/// <summary>
	/// Each state owns its own transform holder, which SetTransforms links to a scene transform.
	/// </summary>
	public NetworkTransform PlayerTransform { get; } = new NetworkTransform();
	public bool PlayerMoving { get => moving; set => Set(ref moving, value); }
	public float PlayerResistance { get => resistance; set => Set(ref resistance, value); }
	public bool PlayerStunned { get => stunned; set => Set(ref stunned, value); }
	public int ItemId { get => itemId; set => Set(ref itemId, value); }
	public int AttackId { get => attackId; set => Set(ref attackId, value); }
	public int PlayerScore { get => score; set => Set(ref score, value); }
	public int PlayerColor { get => color; set => Set(ref color, value); }
	public string PlayerName { get => playerName; set => Set(ref playerName, value); }
	public Vector3 AttackTarget { get => attackTarget; set => Set(ref attackTarget, value); }
	public Quaternion PlayerFacing { get => facing; set => Set(ref facing, value); }
}

public class ServerSyncEvent : Bolt.Event
{
	public int TimeRemaining { get; set; }

	public static ServerSyncEvent Create() => new ServerSyncEvent();

	/// <summary>
	/// A listener that is not a Bolt.GlobalEventListener is skipped, so only those get the typed
	/// OnEvent call.
	/// </summary>
	protected override void Raise(GlobalEventListenerBase listener) => (listener as Bolt.GlobalEventListener)?.OnEvent(this);
}

public class PlayerKill : Bolt.Event
{
	public string Name { get; set; }

	public static PlayerKill Create() => new PlayerKill();

	protected override void Raise(GlobalEventListenerBase listener) => (listener as Bolt.GlobalEventListener)?.OnEvent(this);
}

public static class BoltPrefabs
{
	/// <summary>
	/// Id 1 is the key under which Scenes.Register stores the player template.
	/// </summary>
	public static readonly PrefabId Player = new PrefabId(1);
}

namespace Bolt
{
	public class GlobalEventListener : GlobalEventListenerBase
	{
		public virtual void OnEvent(ServerSyncEvent evnt) { }
		/// <summary>
		/// Both overloads do nothing; a listener overrides only the events it handles.
		/// </summary>
		public virtual void OnEvent(PlayerKill evnt) { }
	}
}
