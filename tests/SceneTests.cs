/*
 * Loads scenes directly rather than through the menu and tests single components: the effect pool,
 * the sound manager's slots, quality-dependent post-processing, the arena height map and the
 * scrolling water texture.
 */
using AlroZo;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameTest
{
	static void Load(string scene)
	{
		Scenes.Register();
		SceneManager.LoadScene(scene);
		Engine.Frame();
		Engine.Frame();
	}

	[Fact]
	public void EffectPoolReturnsEffectsAfterTheirTimeAndReusesThem()
	{
		Load("Game");
		// An effect placed for 0.5 s is inactive by 0.6 s and is handed out again; while it is
		// active, the pool gives out another object.
		GameObject effect = EffectPool.ST.PlaceEffect(0, new Vector3(1f, 2f, 0f), 0.5f);
		Assert.Equal(2f, effect.transform.position.y);
		Engine.Run(0.6f);
		Assert.False(effect.activeSelf);
		Assert.Same(effect, EffectPool.ST.PlaceEffect(0, new Vector3()));
		Assert.True(effect.activeSelf);
		Assert.NotSame(effect, EffectPool.ST.PlaceEffect(0, new Vector3()));
	}

	[Fact]
	public void SoundManagerPlaysRoundRobinAndFreesBgmSlots()
	{
		Load("Pre Game");
		SoundManager sound = SoundManager.ST;
		// PlaySound returns its slot, cycling through three; stopping a BGM that was started twice
		// still frees the first source, which the next PlayBGM reuses at the given volume.
		Assert.Equal(new[] { 0, 1, 2, 0 }, new[] { sound.PlaySound(0), sound.PlaySound(1), sound.PlaySound(2), sound.PlaySound(0) });
		AudioSource first = sound.GetComponent<AudioSource>();
		sound.PlayBGM(0);
		sound.PlayBGM(0);
		sound.StopBGM(0);
		Assert.False(first.isPlaying);
		sound.PlayBGM(0, 0.5f);
		Assert.True(first.isPlaying);
		Assert.Equal(0.5f, first.volume);
		sound.PauseAllBGM();
		Assert.False(first.isPlaying);
		sound.ResumeAllBGM();
		Assert.True(first.isPlaying);
	}

	[Fact]
	public void HeightMapQualityLevelAndTextureScroller()
	{
		// Quality is set before the load so that each scene's profile reflects level 1; the height
		// map gives -1 at the centre and 6, flagged as a pit, at (12, -3).
		QualitySettings.SetQualityLevel(1);
		Load("Pre Game");
		PostProcessProfile menu = Camera.main.GetComponent<PostProcessVolume>().profile;
		Assert.True(menu.GetSetting<AmbientOcclusion>().enabled.value);
		Assert.False(menu.GetSetting<Bloom>().enabled.value);

		Load("Game");
		PostProcessProfile game = Camera.main.GetComponent<PostProcessVolume>().profile;
		Assert.True(game.GetSetting<Vignette>().enabled.value);
		Assert.False(game.GetSetting<AmbientOcclusion>().enabled.value);
		Assert.Equal(-1f, ArenaHeightMap.GetHeight(new Vector2(0f, 0f)), 3);
		Assert.Equal(6f, ArenaHeightMap.GetHeight(new Vector2(12f, -3f)), 3);
		ArenaHeightMap.GetHeight(new Vector2(0f, 0f), out bool pit);
		Assert.False(pit);
		ArenaHeightMap.GetHeight(new Vector2(12f, -3f), out pit);
		Assert.True(pit);

		Material water = Object.FindObjectsOfType<TextureScroller>()[0].GetComponent<MeshRenderer>().material;
		Vector2 offset = water.mainTextureOffset;
		Engine.Run(1f);
		Assert.NotEqual(offset, water.mainTextureOffset);
	}
}
