// Stand-in for TextMesh Pro: texts and an input field that keep what the scripts set; nothing is drawn.
using System;
using UnityEngine;

namespace TMPro
{
	[Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, UpperCase = 16 }

	public class TMP_Text : Component
	{
		public string text = "";
		public Color color = Color.white;
		public FontStyles fontStyle;

		public void SetText(string sourceText) => text = sourceText;
	}

	public class TMP_InputField : Component
	{
		public string text = "";
	}
}
