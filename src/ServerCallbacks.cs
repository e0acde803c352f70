/*
 * Server-only timekeeper for a 120-second match. The first connection starts the clock. The
 * remaining seconds are broadcast half a second after each connection and at least every 5 s after
 * that. The match is quit once one or fewer connections remain.
 */
using Bolt;
using UnityEngine;

[BoltGlobalBehaviour(BoltNetworkModes.Server)]
public class ServerCallbacks : GlobalEventListener
{
	// Server gets to do time stuff.
	
	private bool matchStarted;
	private float matchStartTime;
	private float lastSyncedTime;

	private void SyncTime()
	{
		ServerSyncEvent evt = ServerSyncEvent.Create();
		// For example, starting at 10 s with BoltNetwork.Time at 70 gives 60, clamped at 0.
		evt.TimeRemaining = Mathf.Max(0, Mathf.RoundToInt(120f + matchStartTime - BoltNetwork.Time));
		evt.Send();
		lastSyncedTime = BoltNetwork.Time;
	}

	public override void Connected(BoltConnection connection)
	{
		// Start the match on the first connection.
		if (!matchStarted)
		{
			matchStartTime = BoltNetwork.Time;
			matchStarted = true;
			
			GameHUD.ST.DoneWaiting();
		}

		Invoke("SyncTime", 0.5f);
	}

	public override void Disconnected(BoltConnection connection)
	{
		int c = 0;
		// Counts connections by enumerating them.
		foreach (BoltConnection conn in BoltNetwork.Connections) c++;
		if (c <= 1 && matchStarted)
		{
			NetworkCallbacks.QuitMatch(false);
		}
	}

	private void Update()
	{
		if (matchStarted && BoltNetwork.Time - lastSyncedTime > 5f)
		{
			SyncTime();
		}
	}
}
