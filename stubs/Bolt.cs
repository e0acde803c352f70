// Stand-in for Photon Bolt, UdpKit and the Photon cloud, on one machine: starts and shutdowns,
// sessions, connections, entities with state callbacks and events, all run by the engine's frames.
// There is no network: the cloud's list and the other machines are played through BoltCloud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using UdpKit;
using UdpKit.platform.photon;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UdpKit
{
	public enum UdpSessionSource { Photon }

	public class UdpEndPoint { }

	public class UdpPlatform { }

	public class Map<TKey, TValue> : Dictionary<TKey, TValue> { }

	public class UdpSession
	{
		public Guid Id { get; } = Guid.NewGuid();
		public UdpSessionSource Source => UdpSessionSource.Photon;
		public int ConnectionsCurrent { get; set; }
		public string HostName { get; set; }
	}
}

namespace UdpKit.platform.photon
{
	public class PhotonPlatform : UdpPlatform { }

	public class PhotonSession : UdpSession
	{
		public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
		public bool IsOpen { get; set; }
		public bool IsVisible { get; set; }
	}
}

namespace Bolt
{
	public interface IProtocolToken { }

	public delegate void AddCallback(Action callback);

	public delegate void PropertyCallbackSimple();

	public enum BoltNetworkModes { Any, Server, Client }

	/// <summary>Bolt creates these classes when it starts in their mode.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class BoltGlobalBehaviourAttribute : Attribute
	{
		internal BoltNetworkModes mode;
		public BoltGlobalBehaviourAttribute(BoltNetworkModes mode = BoltNetworkModes.Any) { this.mode = mode; }
	}

	public struct PrefabId
	{
		internal int value;
		public PrefabId(int value) { this.value = value; }
	}

	public class NetworkTransform
	{
		internal Transform transform;
	}

	public interface IState
	{
		void SetTransforms(NetworkTransform networkTransform, Transform transform);
		void AddCallback(string path, PropertyCallbackSimple callback);
	}

	/// <summary>
	/// Base of the generated state classes: a property's callbacks fire on the frame after it
	/// changed, never inside the setter, and not at all when it was set to the same value.
	/// </summary>
	public abstract class NetworkState : IState
	{
		Dictionary<string, List<PropertyCallbackSimple>> callbacks = new Dictionary<string, List<PropertyCallbackSimple>>();
		List<string> changed = new List<string>();

		public void SetTransforms(NetworkTransform networkTransform, Transform transform) => networkTransform.transform = transform;

		public void AddCallback(string path, PropertyCallbackSimple callback)
		{
			if (!callbacks.ContainsKey(path)) callbacks[path] = new List<PropertyCallbackSimple>();
			callbacks[path].Add(callback);
		}

		protected void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			if (!changed.Contains(property)) changed.Add(property);
		}

		internal void Pump()
		{
			string[] now = changed.ToArray();
			changed.Clear();
			foreach (string p in now)
				if (callbacks.TryGetValue(p, out var list))
					foreach (PropertyCallbackSimple c in list) c();
		}
	}

	/// <summary>Base of the generated events: Send raises the event on every listener of this machine.</summary>
	public abstract class Event
	{
		/// <summary>
		/// In this stub, Send only raises the event on this machine's listeners and records it in
		/// BoltCloud.sent; Bolt also sends it to the other machines that the event's targets name.
		/// </summary>
		public void Send()
		{
			RaiseAll();
			BoltCloud.sent.Add(this);
		}

		internal void RaiseAll() => BoltNetwork.Raise(Raise);

		protected abstract void Raise(GlobalEventListenerBase listener);
	}

	public abstract class GlobalEventListenerBase : MonoBehaviour
	{
		public virtual void BoltStartBegin() { }
		public virtual void BoltStartDone() { }
		public virtual void BoltStartFailed() { }
		public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
		public virtual void Connected(BoltConnection connection) { }
		public virtual void Disconnected(BoltConnection connection) { }
		public virtual void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) { }
		public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) { }
		public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
		public virtual void SessionConnectFailed(UdpSession session, IProtocolToken token) { }
		public virtual void SessionCreationFailed(UdpSession session) { }
		public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList) { }
		public virtual void SceneLoadLocalDone(string map) { }
	}
}

namespace Bolt.Photon
{
	public class PhotonRoomProperties : IProtocolToken
	{
		internal Dictionary<string, object> properties = new Dictionary<string, object>();
		public bool IsOpen { get; set; }
		public bool IsVisible { get; set; }
		public object this[string key] { get => properties[key]; set => properties[key] = value; }
	}
}

namespace Bolt.Matchmaking
{
	public static class BoltMatchmaking
	{
		/// <summary>Lists this server's session in the cloud and loads its scene.</summary>
		public static void CreateSession(string sessionID, IProtocolToken token = null, string sceneToLoad = null)
		{
			if (!BoltNetwork.IsServer) return;
			var p = token as Photon.PhotonRoomProperties ?? new Photon.PhotonRoomProperties();
			BoltNetwork.own = new PhotonSession { HostName = sessionID, ConnectionsCurrent = 1, IsOpen = p.IsOpen, IsVisible = p.IsVisible, Properties = p.properties };
			BoltNetwork.sessions[BoltNetwork.own.Id] = BoltNetwork.own;
			BoltNetwork.LoadScene(sceneToLoad);
		}

		public static void UpdateSession(IProtocolToken token)
		{
			if (BoltNetwork.own == null || !(token is Photon.PhotonRoomProperties p)) return;
			BoltNetwork.own.IsOpen = p.IsOpen;
			BoltNetwork.own.IsVisible = p.IsVisible;
		}
	}
}

public class BoltConnection
{
	public uint ConnectionId { get; internal set; }
}

public class BoltEntity : Component
{
	public bool IsOwner { get; internal set; }
	internal IState state;
	internal BoltConnection source;
}

public abstract class EntityBehaviour : MonoBehaviour
{
	public BoltEntity entity { get; internal set; }
	public virtual void Attached() { }
	public virtual void SimulateOwner() { }
	internal abstract Type StateType { get; }
}

public abstract class EntityBehaviour<TState> : EntityBehaviour where TState : IState
{
	public TState state => (TState)entity.state;
	internal override Type StateType => typeof(TState);
}

public static class BoltLauncher
{
	/// <summary>
	/// Empty in this stub, so the platform is ignored, whereas in Bolt this call sets the platform
	/// that the next start uses.
	/// </summary>
	public static void SetUdpPlatform(UdpPlatform platform) { }
	/// <summary>
	/// The port argument is ignored here and no socket is opened; Bolt binds its local socket to
	/// that port.
	/// </summary>
	public static void StartClient(int port) => BoltNetwork.Start(false);
	public static void StartServer(int port) => BoltNetwork.Start(true);
}

public static class BoltNetwork
{
	internal static Map<Guid, UdpSession> sessions = new Map<Guid, UdpSession>();
	internal static Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();
	internal static List<BoltConnection> connections = new List<BoltConnection>();
	internal static List<BoltEntity> entities = new List<BoltEntity>();
	internal static PhotonSession own, connecting;
	internal static uint lastConnectionId;
	static bool server, starting;
	static int generation;
	static GameObject globals;
	static string sceneLoading;
	static int sceneRequested;
	static readonly UdpEndPoint endPoint = new UdpEndPoint();

	static BoltNetwork()
	{
		Engine.Hooks += Frame;
		Engine.Resetting += Reset;
	}

	public static bool IsRunning { get; private set; }
	public static bool IsServer => IsRunning && server;
	public static bool IsClient => IsRunning && !server;
	public static float Time => UnityEngine.Time.time;
	public static float FrameDeltaTime => UnityEngine.Time.deltaTime;
	public static BoltConnection Server { get; private set; }
	public static IEnumerable<BoltConnection> Connections => connections;
	public static Map<Guid, UdpSession> SessionList => sessions;

	/// <summary>
	/// Empty in this stub, so no token class is recorded; Bolt registers the class so that tokens
	/// of that type can be serialized.
	/// </summary>
	public static void RegisterTokenClass<T>() where T : IProtocolToken { }

	internal static void Raise(Action<GlobalEventListenerBase> callback)
	{
		foreach (GlobalEventListenerBase l in Engine.Live<GlobalEventListenerBase>())
			if (l != null) callback(l);
	}

	internal static void Start(bool asServer)
	{
		int gen = ++generation;
		starting = true;
		Engine.Later(() =>
		{
			if (gen != generation) return;
			starting = false;
			server = asServer;
			globals = new GameObject("Bolt Global Behaviours");
			Object.DontDestroyOnLoad(globals);
			foreach (Type t in AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(BoltNetwork).Assembly.GetName().Name))
				.SelectMany(a => a.GetTypes()))
			{
				BoltNetworkModes? mode = t.GetCustomAttribute<BoltGlobalBehaviourAttribute>()?.mode;
				if (mode == BoltNetworkModes.Any || mode == (server ? BoltNetworkModes.Server : BoltNetworkModes.Client)) globals.AddComponent(t);
			}
			Raise(l => l.BoltStartBegin());
			IsRunning = true;
			Raise(l => l.BoltStartDone());
			if (!server) Raise(l => l.SessionListUpdated(sessions));
		});
	}

	/// <summary>
	/// Listeners register their callbacks, entities and global behaviours go, then the callbacks run.
	/// </summary>
	public static void ShutdownImmediate()
	{
		generation++;
		if (!IsRunning && !starting) return;
		var callbacks = new List<Action>();
		Raise(l => l.BoltShutdownBegin(callbacks.Add));
		foreach (BoltEntity e in entities) Object.Destroy(e.gameObject);
		Object.Destroy(globals);
		if (own != null) sessions.Remove(own.Id);
		Stop();
		foreach (Action c in callbacks) c();
	}

	static void Stop()
	{
		IsRunning = starting = false;
		Server = null;
		connections.Clear();
		entities.Clear();
		own = connecting = null;
		sceneLoading = null;
	}

	/// <summary>The connection arrives on the next frame; a session gone by then fails, a closed or full one refuses.</summary>
	public static void Connect(UdpSession session)
	{
		var s = (PhotonSession)session;
		connecting = s;
		Raise(l => l.ConnectAttempt(endPoint, null));
		int gen = generation;
		Engine.Later(() =>
		{
			if (gen != generation) return;
			connecting = null;
			if (!sessions.ContainsKey(s.Id)) Raise(l => l.ConnectFailed(endPoint, null));
			else if (!s.IsOpen || s.ConnectionsCurrent >= 4) Raise(l => l.ConnectRefused(endPoint, null));
			else
			{
				s.ConnectionsCurrent++;
				Server = new BoltConnection { ConnectionId = ++lastConnectionId };
				Raise(l => l.Connected(Server));
				LoadScene("Game");
			}
		});
	}

	internal static void LoadScene(string scene)
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		sceneLoading = scene;
		sceneRequested = Engine.frame;
	}

	public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation) => Spawn(prefabId, position, rotation, null);

	internal static BoltEntity Spawn(PrefabId prefabId, Vector3 position, Quaternion rotation, BoltConnection source)
	{
		BoltEntity entity = null;
		Engine.Copy(prefabs[prefabId.value], null, g =>
		{
			g.transform.position = position;
			g.transform.rotation = rotation;
			entity = g.AddComponent<BoltEntity>();
			entity.IsOwner = source == null;
			entity.source = source;
		});
		entities.Add(entity);
		foreach (EntityBehaviour b in entity.gameObject.components.OfType<EntityBehaviour>().ToList())
		{
			entity.state ??= (IState)Activator.CreateInstance(b.StateType.Assembly.GetTypes().First(t => !t.IsAbstract && b.StateType.IsAssignableFrom(t)));
			b.entity = entity;
			b.Attached();
		}
		return entity;
	}

	public static void Destroy(GameObject gameObject)
	{
		entities.Remove(gameObject.GetComponent<BoltEntity>());
		Object.Destroy(gameObject);
	}

	static void Frame()
	{
		entities.RemoveAll(e => e == null);
		foreach (BoltEntity e in entities.ToList())
			if (e.IsOwner)
				foreach (EntityBehaviour b in e.gameObject.components.OfType<EntityBehaviour>().ToList())
					if (b.started && e != null) b.SimulateOwner();
		foreach (BoltEntity e in entities.ToList()) ((NetworkState)e.state).Pump();
		if (sceneLoading != null && Engine.scene == sceneLoading && Engine.sceneFrame >= sceneRequested && Engine.frame > Engine.sceneFrame)
		{
			string s = sceneLoading;
			sceneLoading = null;
			Raise(l => l.SceneLoadLocalDone(s));
		}
	}

	static void Reset()
	{
		generation++;
		Stop();
		sessions.Clear();
		lastConnectionId = 0;
		BoltCloud.sent.Clear();
	}
}

/// <summary>
/// The cloud and the other machines, for the host and tests: their sessions, clients that join and
/// leave, their players and what this machine sent them.
/// </summary>
public static class BoltCloud
{
	public static List<Event> sent = new List<Event>();

	/// <summary>An event from another machine arrives.</summary>
	public static void Receive(Event evnt) => evnt.RaiseAll();

	public static void RegisterPrefab(PrefabId prefabId, GameObject template) => BoltNetwork.prefabs[prefabId.value] = template;

	/// <summary>Another machine's match appears in the list; a searching client hears of it at once.</summary>
	public static PhotonSession AddSession(int players, int gameVersion, bool open)
	{
		var s = new PhotonSession { HostName = "host-" + (BoltNetwork.sessions.Count + 1), ConnectionsCurrent = players, IsOpen = open, IsVisible = true };
		s.Properties["gameVersion"] = gameVersion;
		BoltNetwork.sessions[s.Id] = s;
		if (BoltNetwork.IsClient && BoltNetwork.Server == null) BoltNetwork.Raise(l => l.SessionListUpdated(BoltNetwork.sessions));
		return s;
	}

	/// <summary>A client joins this server's match; or, while this machine connects, one more player fills that session.</summary>
	public static void Join()
	{
		if (BoltNetwork.connecting != null)
		{
			BoltNetwork.connecting.ConnectionsCurrent++;
			return;
		}
		if (!BoltNetwork.IsServer) return;
		var c = new BoltConnection { ConnectionId = ++BoltNetwork.lastConnectionId };
		BoltNetwork.connections.Add(c);
		if (BoltNetwork.own != null) BoltNetwork.own.ConnectionsCurrent++;
		BoltNetwork.Raise(l => l.Connected(c));
	}

	/// <summary>
	/// The other machine leaves: the last client of this server, this client's server, or the host of
	/// the session that this machine is connecting to.
	/// </summary>
	public static void Leave()
	{
		if (BoltNetwork.connecting != null)
		{
			BoltNetwork.sessions.Remove(BoltNetwork.connecting.Id);
			return;
		}
		BoltConnection c = BoltNetwork.IsServer ? BoltNetwork.connections.LastOrDefault() : BoltNetwork.Server;
		if (c == null) return;
		BoltNetwork.Raise(l => l.Disconnected(c));
		BoltNetwork.connections.Remove(c);
		if (BoltNetwork.own != null && BoltNetwork.IsServer) BoltNetwork.own.ConnectionsCurrent--;
		foreach (BoltEntity e in BoltNetwork.entities.Where(e => e.source == c).ToList()) BoltNetwork.Destroy(e.gameObject);
	}

	/// <summary>The other machine's player: not owned here, its state written by the caller.</summary>
	public static T Spawn<T>(PrefabId prefabId, Vector3 position) where T : Component =>
		BoltNetwork.Spawn(prefabId, position, Quaternion.identity, BoltNetwork.Server ?? BoltNetwork.connections.LastOrDefault() ?? new BoltConnection()).GetComponent<T>();
}
