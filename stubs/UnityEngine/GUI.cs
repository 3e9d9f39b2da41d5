// Stand-in for the Unity engine's immediate-mode GUI, which can't be had here: only the members the
// library calls. Its screen is standard output: each draw call writes one line with the call, its
// rect, colour and text.
using System;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold
	}

	public enum TextClipping
	{
		Overflow,
		Clip
	}

	public enum ScaleMode
	{
		StretchToFill
	}

	public class Font
	{
		public int fontSize = 12;
	}

	public class Texture
	{
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}

		public void SetPixel(int x, int y, Color color)
		{
		}

		public void Apply()
		{
		}
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public FontStyle fontStyle = FontStyle.Normal;
		public Font font = null;
		public bool wordWrap = false;
		public TextClipping clipping = TextClipping.Overflow;

		// The text's line count times one line height: the font size plus one pixel.
		public float CalcHeight(GUIContent content, float width)
		{
			int lineHeight = (font != null ? font.fontSize : 12) + 1;
			return content.text.Split('\n').Length * lineHeight;
		}
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Draw("Label", position, style.normal.textColor, text);
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			Draw("Box", position, style.normal.textColor, text);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			Draw("DrawTexture", position, color, "");
		}

		static void Draw(string call, Rect position, Color color, string text)
		{
			Console.WriteLine("GUI.{0} {1} {2} \"{3}\"", call, position, color, text);
		}
	}
}
