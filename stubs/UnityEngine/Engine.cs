// Stand-in for the Unity engine's state and services, which can't be had here: only the members
// the library calls. Whoever plays the engine (example, tests) sets the state.
using System;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// In Unity frameCount and fixedTime are read-only and advanced by the engine; here they
		/// are plain fields that keep what the host last set.
		/// </summary>
		public static int frameCount = 0;
		public static float fixedTime = 0f;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Application
	{
		public static bool isPlaying = false;
		public static bool isLoadingLevel = false;
		public static string dataPath = Environment.CurrentDirectory + "/Assets";
	}

	public static class Debug
	{
		/// <summary>
		/// Unity's Debug.Break pauses the editor; this one only writes a line to standard output.
		/// </summary>
		public static void Break()
		{
			Console.WriteLine("Debug.Break: no editor to pause");
		}
	}

	public enum EventType
	{
		MouseDown,
		Repaint
	}

	public class Event
	{
		public static Event current = new Event();

		public EventType type = EventType.Repaint;
		public Vector2 mousePosition;
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", x, y, width, height);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color yellow { get { return new Color(1f, 1f, 0f); } }

		public static Color Lerp(Color from, Color to, float t)
		{
			t = Math.Max(0f, Math.Min(1f, t));
			return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
		}

		public static Color operator *(Color c, float f)
		{
			return new Color(c.r * f, c.g * f, c.b * f, c.a * f);
		}

		public static Color operator +(Color c, Color d)
		{
			return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
		}

		public override string ToString()
		{
			return string.Format("RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a);
		}
	}

	public static class Mathf
	{
		public static int Clamp(int value, int min, int max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static int Min(int a, int b)
		{
			return Math.Min(a, b);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}
}
