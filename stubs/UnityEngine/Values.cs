// Stand-in for the Unity engine (UnityEngine): value types, math, random, time, input, screen,
// application and the debug log.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override string ToString() => $"({x:0.##}, {y:0.##})";
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
	}

	public struct Quaternion
	{
		/// <summary>
		/// This struct has no components, so identity is an empty value; Unity's
		/// Quaternion.identity is (0, 0, 0, 1).
		/// </summary>
		public static Quaternion identity => new Quaternion();
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1.0f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1, 1);
	}

	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public static class Mathf
	{
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0.0f, 1.0f);
	}

	public static class Random
	{
		static System.Random s_random = new System.Random();

		public static void InitState(int seed) => s_random = new System.Random(seed);
		/// <summary>The upper bound is excluded for ints and included for floats.</summary>
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
	}

	public static class Time
	{
		/// <summary>
		/// These are plain fields holding whatever was last written; Unity's engine advances time,
		/// deltaTime and frameCount itself each frame.
		/// </summary>
		public static float deltaTime;
		public static float unscaledDeltaTime;
		public static float timeScale = 1.0f;
		public static float time;
		public static int frameCount;
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 1920 by 1080 here, while Unity reports the real window size.
		/// </summary>
		public static int width = 1920;
		public static int height = 1080;
	}

	public static class Input
	{
		static bool s_pressed;

		public static Vector3 mousePosition;
		/// <summary>
		/// Only button 0 can read as pressed here; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && s_pressed;

		/// <summary>Host side: moves the mouse and presses the left button for the next frame.</summary>
		public static void Press(Vector3 screenPoint)
		{
			mousePosition = screenPoint;
			s_pressed = true;
		}

		internal static void EndFrame() => s_pressed = false;
	}

	public static class Application
	{
		public static string absoluteURL = "";
		/// <summary>Host side: set once the game asks to quit.</summary>
		public static bool quitRequested;

		public static void Quit() => quitRequested = true;
	}

	public static class Debug
	{
		/// <summary>Host side: where log lines and played sounds go.</summary>
		public static Action<string> Output = Console.WriteLine;

		public static void Log(object message) => Output(message?.ToString());
		public static void LogWarning(object message) => Output("warning: " + message);
		public static void LogError(object message) => Output("error: " + message);
	}
}
