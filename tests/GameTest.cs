using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine is static, as Unity's is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new process would: a new engine, the game's statics at their defaults and
/// an empty save folder; it then drives the example's scenes and commands.
/// </summary>
public abstract class GameTest : IDisposable
{
	readonly string data = Directory.CreateTempSubdirectory().FullName;

	protected GameTest()
	{
		Engine.Reset();
		foreach (FieldInfo f in typeof(Menu).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
		{
			if (f.GetValue(null) is IList list) list.Clear();
			else if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		}
		Application.persistentDataPath = data;
		QualitySettings.SetQualityLevel(2);
	}

	public void Dispose() => Directory.Delete(data, true);

	protected string Saved => File.ReadAllText(Path.Combine(data, "save.ini"));

	protected string Start(string save = null)
	{
		if (save != null) File.WriteAllText(Path.Combine(data, "save.ini"), save);
		return Program.Start();
	}

	protected static string Do(params string[] lines) => string.Concat(lines.Select(Program.Do));

	protected static void Until(Func<bool> done, float seconds = 20f)
	{
		for (int frames = 0; !done(); frames++)
		{
			Assert.True(frames < seconds * 60f, "timed out");
			Engine.Frame();
		}
	}

	protected static Player Me => GameController.myPlayer;

	/// <summary>From the menu: Play, host when no session is found, spawn, and a client joins.</summary>
	protected static void Host()
	{
		Do("click Play");
		Until(() => Me != null);
		Do("join", "wait 1");
	}

	protected void Hosted(string name = "Bob")
	{
		Start();
		Do("type " + name);
		Host();
	}

	/// <summary>The other machine's player appears beside mine.</summary>
	protected static Player Enemy(float dx, float dy, string name = "Rival")
	{
		Vector2 p = Me.transform.position;
		Do(FormattableString.Invariant($"enemy {p.x + dx} {p.y + dy} {name}"), "wait 0.1");
		return GameController.otherPlayers.Last();
	}
}
