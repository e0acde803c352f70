// What the scenes "Pre Game" and "Game" and the player prefab hold in the editor, built in code;
// the art is blank placeholders.
using System.Linq;
using AlroZo;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static class Scenes
{
	/// <summary>
	/// Program.Start calls this before loading "Pre Game"; "Game" is the scene that
	/// BoltNetwork.Connect loads.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterScene("Pre Game", PreGame);
		Engine.RegisterScene("Game", Game);
		// BoltNetwork.Spawn copies the template stored under this id, so every player, local or
		// another machine's, is built by PlayerPrefab.
		BoltCloud.RegisterPrefab(BoltPrefabs.Player, Engine.Prefab(PlayerPrefab));
	}

	/// <summary>
	/// The parent is set with worldPositionStays false, so x, y and z are local to the parent, or
	/// world values when the parent is null; the active flag is applied last.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f, bool active = true)
	{
		var g = new GameObject(name);
		g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y, z);
		g.SetActive(active);
		return g;
	}

	/// <summary>
	/// A child object of the given name carrying a text component that holds the given text, empty
	/// by default.
	/// </summary>
	static TMP_Text Text(string name, Transform parent, string text = "")
	{
		TMP_Text t = Obj(name, parent).AddComponent<TMP_Text>();
		t.text = text;
		return t;
	}

	static void MainCamera(bool isMenu)
	{
		GameObject cam = Obj("Main Camera", null, 0f, -8.65f, -7.25f);
		cam.AddComponent<Camera>();
		var profile = new PostProcessProfile();
		profile.settings.AddRange(new PostProcessEffectSettings[] { new Vignette(), new AmbientOcclusion(), new Bloom(), new DepthOfField() });
		cam.AddComponent<PostProcessVolume>().profile = profile;
		// Both scenes get the same camera pose and the same four post effects; only the menu flag
		// differs.
		cam.AddComponent<AdjustPostProcessing>().isMenu = isMenu;
	}

	static void PreGame()
	{
		MainCamera(true);
		Obj("Login").AddComponent<Login>();
		Transform ui = Obj("Canvas").transform;
		Menu menu = Obj("Menu").AddComponent<Menu>();
		menu.textOnlineCounter = Text("Online Counter", ui);
		// The searching text sits in a panel that starts inactive.
		menu.textSearching = Text("Searching", Obj("Searching Panel", ui, active: false).transform, "PROCURANDO PARTIDA");
		menu.textScore = Text("Score", Obj("Score Panel", ui).transform);
		menu.textVerified = Text("Verified", ui);
		// The verified text starts hidden; the menu decides when to show it.
		menu.textVerified.gameObject.SetActive(false);
		menu.textLeaderboard = Text("Leaderboard", ui);
		menu.inputNickname = Obj("Nickname", ui).AddComponent<TMP_InputField>();
		menu.uiPlayMode = Obj("Play Mode", ui);
		menu.cursorTexture = new Texture2D(32, 32);

		SoundManager sound = Obj("Sound Manager").AddComponent<SoundManager>();
		sound.maxSimultaneousBGM = 2;
		sound.maxSimultaneousSFX = 3;
		sound.maxPositionalSFX = 2;
		sound.listBGM = new[] { new AudioClip { name = "Theme" } };
		sound.listSFX = new[] { new AudioClip { name = "Click" }, new AudioClip { name = "Error" }, new AudioClip { name = "Grant" } };
		// sfxError and sfxGrant are indexes into listSFX: 1 is "Error", 2 is "Grant", and 0 is
		// "Click".
		sound.sfxError = 1;
		sound.sfxGrant = 2;
	}

	static void Game()
	{
		MainCamera(false);
		GameController controller = Obj("Game Controller").AddComponent<GameController>();
		// The spawn area is an 8 by 8 box on the controller, which stays at the origin.
		controller.spawnArea = Obj("Spawn Area", controller.transform).AddComponent<BoxCollider2D>();
		controller.spawnArea.size = new Vector2(8f, 8f);

		GameHUD hud = Obj("HUD").AddComponent<GameHUD>();
		hud.objWaiting = Text("Waiting", hud.transform, "AGUARDANDO JOGADORES").gameObject;
		hud.textTime = Text("Time", hud.transform);

		// Post Game starts inactive, so Program's Click refuses Rematch and Leave until something
		// shows this screen.
		PostGame post = Obj("Post Game", active: false).AddComponent<PostGame>();
		post.postCam = Obj("Post Camera", post.transform, 0f, -3f, -4f);
		post.postCam.transform.rotation = Quaternion.Euler(-60f, 0f, 0f);
		// Four leaderboard rows, "Rank 1" to "Rank 4", each with a name text and a score text.
		post.lbEntries = Enumerable.Range(1, 4).Select(i => new PostGame.LBEntry
		{
			name = Text($"Rank {i} Name", post.transform),
			score = Text($"Rank {i} Score", post.transform)
		}).ToArray();
		controller.postGame = post;

		EffectPool pool = Obj("Effect Pool").AddComponent<EffectPool>();
		// Effect index 0 is "Death Effect" and 1 is "Spawn Effect"; each prefab builds an object
		// with a sprite renderer.
		pool.effectPrefabs = new[] { "Death Effect", "Spawn Effect" }
			.Select(n => Engine.Prefab(() => Obj(n).AddComponent<SpriteRenderer>().gameObject)).ToArray();

		// A flat disc of arena (alpha 0, radius 8) in a pit (alpha 1) over the map's 30 by 30 units.
		ArenaHeightMap arena = Obj("Arena").AddComponent<ArenaHeightMap>();
		// At 60 pixels over 30 units, two pixels make one unit, which is why the distance from the
		// centre (29.5, 29.5) is halved: pixel (45, 29) lies 7.75 units out and is arena, pixel
		// (46, 29) lies 8.25 out and is pit.
		arena.heightMap = new Texture2D(60, 60);
		for (int x = 0; x < 60; x++)
			for (int y = 0; y < 60; y++)
				arena.heightMap.SetPixel(x, y, new Color(0f, 0f, 0f, new Vector2(x - 29.5f, y - 29.5f).magnitude / 2f < 8f ? 0f : 1f));
		Obj("Pit Limit", arena.transform, 0f, 0f, 2.5f);

		// The water sits under the arena at z 3, below the pit limit at 2.5.
		GameObject water = Obj("Water", arena.transform, 0f, 0f, 3f);
		water.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Water" };
		water.AddComponent<TextureScroller>();
		water.AddComponent<ApplyTransform>();
	}

	static GameObject PlayerPrefab()
	{
		GameObject root = Obj("Player");
		Player player = root.AddComponent<Player>();
		root.AddComponent<CircleCollider2D>();
		root.AddComponent<Rigidbody2D>();

		Transform holder = Obj("Holder", root.transform).transform;
		GameObject model = Obj("Model", holder);
		// The model's animator starts on "Fists"; animRanged and animMelee are the controllers
		// kept for the two weapons.
		model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Fists" };
		Obj("Cube.001", model.transform).AddComponent<SkinnedMeshRenderer>();
		player.myModel = model.transform;
		// Both weapons start inactive under the same holder as the model.
		player.weaponRanged = Obj("Ranged Weapon", holder, active: false);
		player.weaponMelee = Obj("Melee Weapon", holder, active: false);
		// Ahead of the body, outside its collider, so that pellets leave it.
		player.psRangedWeapon = Obj("Muzzle", player.weaponRanged.transform, 0f, 0.9f).AddComponent<ParticleSystem>();
		player.animRanged = new RuntimeAnimatorController { name = "Ranged" };
		player.animMelee = new RuntimeAnimatorController { name = "Melee" };

		player.textNick = Text("Nick", root.transform);
		player.textScore = Text("Score", root.transform);
		player.myResistance = Obj("Resistance", root.transform).AddComponent<SpriteRenderer>();
		// Four colours; Program gives another machine's player an index of 1 to 3.
		player.playerColors = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.2f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f) }
			.Select(c => new Player.PlayerColor { color = c, material = new Material() }).ToArray();
		// Resistance thresholds run down from 100 to 0 percent, from white through yellow and
		// orange to red.
		player.resistanceColors = new[]
		{
			new Player.ResistanceColor { percent = 100f, color = Color.white },
			new Player.ResistanceColor { percent = 70f, color = new Color(1f, 0.9f, 0.3f) },
			new Player.ResistanceColor { percent = 40f, color = new Color(1f, 0.5f, 0.1f) },
			new Player.ResistanceColor { percent = 0f, color = new Color(1f, 0.1f, 0.1f) }
		};
		return root;
	}
}
