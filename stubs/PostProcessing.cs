// Stand-in for the post-processing stack: a volume's profile holds effect settings that can be
// switched on and off; no image is processed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
	public class BoolParameter
	{
		public bool value;
	}

	public class PostProcessEffectSettings
	{
		public BoolParameter enabled = new BoolParameter();
	}

	public class Vignette : PostProcessEffectSettings { }

	public class AmbientOcclusion : PostProcessEffectSettings { }

	public class Bloom : PostProcessEffectSettings { }

	public class DepthOfField : PostProcessEffectSettings { }

	public class PostProcessProfile
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();
	}

	public class PostProcessVolume : Component
	{
		public PostProcessProfile profile;
	}
}
