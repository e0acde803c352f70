// Stand-in for the Unity engine's cameras, textures, materials, renderers, animation, particles and
// audio: each keeps the state that the scripts set and read; nothing is drawn, animated or heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Component
	{
		/// <summary>
		/// Any camera counts here, while Unity's Camera.main takes only an enabled camera tagged
		/// MainCamera.
		/// </summary>
		public static Camera main => Engine.Live<Camera>().FirstOrDefault();

		/// <summary>
		/// The point is ignored: each ray leaves the camera's position along world +z, while Unity
		/// casts through that screen point along the camera's view.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos) => new Ray(transform.position, new Vector3(0f, 0f, 1f));
	}

	public class Texture2D : Object
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public int width { get; }
		public int height { get; }

		public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

		Color Pixel(int x, int y) => pixels[System.Math.Clamp(y, 0, height - 1) * width + System.Math.Clamp(x, 0, width - 1)];

		/// <summary>Bilinear between pixel centres, clamped at the edges.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)System.Math.Floor(x), y0 = (int)System.Math.Floor(y);
			return Color.Lerp(Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), x - x0),
				Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), x - x0), y - y0);
		}
	}

	public class Material : Object
	{
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		public Material() { }

		public Material(Material source)
		{
			name = source?.name ?? "";
			mainTextureOffset = source?.mainTextureOffset ?? default;
			mainTextureScale = source?.mainTextureScale ?? new Vector2(1f, 1f);
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
		bool ownMaterial;

		/// <summary>The renderer's own copy, made on first use.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial) sharedMaterial = new Material(sharedMaterial);
				ownMaterial = true;
				return sharedMaterial;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Component
	{
		[SerializeField] RuntimeAnimatorController controller;
		Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public string currentState { get; private set; }

		/// <summary>Swapping the controller resets its parameters.</summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => controller;
			set
			{
				controller = value;
				bools.Clear();
			}
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => currentState = stateName;
		public void Play(string stateName, int layer = -1) => currentState = stateName;
		/// <summary>
		/// Any name is stored here, while Unity sets only parameters the controller defines and
		/// warns about others.
		/// </summary>
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f;
		public bool loop, playOnAwake = true;
		bool paused;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			paused = false;
		}

		public void Stop() => isPlaying = paused = false;

		public void Pause()
		{
			paused = isPlaying;
			isPlaying = false;
		}

		public void UnPause()
		{
			isPlaying |= paused;
			paused = false;
		}
	}
}
