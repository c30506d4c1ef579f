// Stand-in for the Unity engine (UnityEngine): camera, 2D point raycast, and rendering, particle,
// light and sound parts kept as plain state. Nothing is drawn; a played sound prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5.0f;

		public static Camera main => Engine.FindAll<Camera>().FirstOrDefault();

		float HalfWidth => orthographicSize * Screen.width / Screen.height;

		public Vector3 ScreenToWorldPoint(Vector3 point) => new Vector3(
			transform.position.x + (point.x / Screen.width - 0.5f) * 2 * HalfWidth,
			transform.position.y + (point.y / Screen.height - 0.5f) * 2 * orthographicSize,
			point.z);

		public Vector3 WorldToViewportPoint(Vector3 point) => new Vector3(
			(point.x - transform.position.x) / (2 * HalfWidth) + 0.5f,
			(point.y - transform.position.y) / (2 * orthographicSize) + 0.5f,
			point.z - transform.position.z);

		public Vector3 WorldToScreenPoint(Vector3 point)
		{
			var viewport = WorldToViewportPoint(point);
			return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
		}
	}

	public class Collider2D : Behaviour {}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		/// <summary>Only the point test: the active box collider under the origin.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			var hit = Engine.FindAll<BoxCollider2D>().FirstOrDefault(box => box.enabled && box.gameObject.activeInHierarchy
				&& Math.Abs(origin.x - box.transform.position.x) <= box.size.x / 2
				&& Math.Abs(origin.y - box.transform.position.y) <= box.size.y / 2);
			return new RaycastHit2D { collider = hit };
		}
	}

	public class Sprite : Object
	{
		public Vector2 size;
		public Sprite(string name, float width = 1.0f, float height = 1.0f) { this.name = name; size = new Vector2(width, height); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		public void SetFloat(string name, float value) => _floats[name] = value;
		public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0.0f;
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public int sortingOrder;
		public Bounds bounds => new Bounds(transform.position, sprite == null ? Vector3.zero : new Vector3(sprite.size.x, sprite.size.y, 0));
	}

	public class MeshRenderer : Renderer {}

	public class TrailRenderer : Renderer
	{
		public bool emitting = true;
	}

	public class Light : Behaviour {}

	public class Animator : Behaviour
	{
		public float speed = 1.0f;
		/// <summary>The last trigger set, so a run can see it.</summary>
		public string lastTrigger;
		public void SetTrigger(string name) => lastTrigger = name;
	}

	public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	public class ParticleSystem : Component
	{
		[SerializeField] ParticleSystemCullingMode _cullingMode;
		[SerializeField] float _simulationSpeed = 1.0f;
		public float time;
		public int particleCount;
		public bool isPlaying;
		public bool isPaused;

		public struct MainModule
		{
			readonly ParticleSystem _system;
			internal MainModule(ParticleSystem system) { _system = system; }
			public ParticleSystemCullingMode cullingMode { get => _system._cullingMode; set => _system._cullingMode = value; }
			public float simulationSpeed { get => _system._simulationSpeed; set => _system._simulationSpeed = value; }
		}

		public MainModule main => new MainModule(this);

		public void Play(bool withChildren = true) { isPlaying = true; isPaused = false; }
		public void Pause(bool withChildren = true) => isPaused = true;
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => isPlaying = false;
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	/// <summary>The speaker is a device: playing prints a line naming the clip.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1.0f;
		public bool loop;

		public void Play() => Debug.Output($"[sound] {clip?.name}{(loop ? " (loop)" : "")}");
		public void PlayOneShot(AudioClip clip, float volumeScale = 1.0f) => Debug.Output($"[sound] {clip?.name}");
	}

	public class Canvas : Behaviour {}
}
