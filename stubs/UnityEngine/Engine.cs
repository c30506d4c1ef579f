// Stand-in for the Unity engine's player loop: the host calls Frame to run one frame; it sends the
// lifecycle messages, steps coroutines and per-frame helpers, and carries out destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Object> _pendingDestroy = new List<Object>();
		static List<Func<bool>> _tickers = new List<Func<bool>>();
		static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Runs each frame after the behaviours until it returns false (tweens, awaits).</summary>
		public static void AddTicker(Func<bool> ticker) => _tickers.Add(ticker);

		public static IEnumerable<T> FindAll<T>() where T : Component =>
			_objects.ToList().Where(go => !go._destroyed).SelectMany(go => go._components.OfType<T>().ToList());

		public static void Frame(float seconds)
		{
			Time.unscaledDeltaTime = seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			var behaviours = FindAll<MonoBehaviour>().ToList();
			foreach (var mb in behaviours)
			{
				if (!mb._started && Running(mb))
				{
					mb._started = true;
					Send(mb, "Start");
				}
			}
			foreach (var mb in behaviours)
			{
				if (mb._started && Running(mb))
					Send(mb, "Update");
			}
			foreach (var mb in behaviours.Where(Running))
				mb.StepCoroutines();

			var tickers = _tickers;
			_tickers = new List<Func<bool>>();
			var keep = tickers.Where(Tick).ToList();
			keep.AddRange(_tickers);
			_tickers = keep;

			Input.EndFrame();
			FlushDestroys();
		}

		/// <summary>Destroys every object, with their OnDisable and OnDestroy, and clears the frame state.</summary>
		public static void Reset()
		{
			foreach (var go in _objects.Where(go => go.transform.parent == null).ToList())
				DestroyNow(go);
			FlushDestroys();
			_objects.Clear();
			_tickers.Clear();
			Time.timeScale = 1.0f;
			Time.time = 0.0f;
			Input.EndFrame();
		}

		static bool Tick(Func<bool> ticker)
		{
			try { return ticker(); }
			catch (Exception e) { Debug.LogError(e); return false; }
		}

		static bool Running(MonoBehaviour mb) => !mb.IsDead && mb._awoken && mb.enabled && mb.gameObject._hierActive;

		internal static void Send(Component target, string message)
		{
			var type = target.GetType();
			if (!_messages.TryGetValue((type, message), out var method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				_messages[(type, message)] = method;
			}
			if (method == null)
				return;
			try { method.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		internal static void Attach(GameObject go, Component component)
		{
			component._gameObject = go;
			go._components.Add(component);
			if (go._hierActive && component is MonoBehaviour mb)
				Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb._awoken)
			{
				mb._awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && mb.gameObject._hierActive && !mb.IsDead)
				Send(mb, "OnEnable");
		}

		/// <summary>Sends Awake/OnEnable or OnDisable where the object's active state in the hierarchy changed.</summary>
		internal static void Refresh(GameObject go)
		{
			bool now = go.activeInHierarchy;
			if (now != go._hierActive)
			{
				go._hierActive = now;
				foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
				{
					if (go._hierActive != now)
						break;
					if (now)
						Wake(mb);
					else if (mb._awoken)
					{
						if (mb.enabled)
							Send(mb, "OnDisable");
						mb.StopAllCoroutines();
					}
				}
			}
			foreach (var child in go.transform._children.ToList())
				Refresh(child.gameObject);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj is not null && !_pendingDestroy.Contains(obj))
				_pendingDestroy.Add(obj);
		}

		static void FlushDestroys()
		{
			while (_pendingDestroy.Count > 0)
			{
				var obj = _pendingDestroy[0];
				_pendingDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.IsDead)
				return;
			if (obj is Component component)
			{
				if (component is MonoBehaviour mb && mb._awoken && mb.gameObject._hierActive && mb.enabled)
					Send(mb, "OnDisable");
				Kill(component);
				component.gameObject._components.Remove(component);
				return;
			}
			if (obj is not GameObject go)
			{
				obj._destroyed = true;
				return;
			}
			go._activeSelf = false;
			Refresh(go);
			foreach (var child in go.GetComponentsInChildren<Component>(true))
				Kill(child);
			foreach (var child in go.GetComponentsInChildren<Transform>(true))
				child.gameObject._destroyed = true;
			go.transform._parent?._children.Remove(go.transform);
			go.transform._parent = null;
			_objects.RemoveAll(o => o._destroyed);
		}

		static void Kill(Component component)
		{
			if (component is MonoBehaviour mb && mb._awoken)
				Send(mb, "OnDestroy");
			component._destroyed = true;
		}

		#region Instantiate
		internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position) where T : Object
		{
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
				return original;

			var map = new Dictionary<object, object>();
			var copy = CopyTree(source, map);
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, pair.Value, from.GetType(), map);
			}

			copy.name = source.name + "(Clone)";
			copy.transform.SetParent(parent, worldPositionStays);
			if (position.HasValue)
				copy.transform.position = position.Value;
			copy._activeSelf = source._activeSelf;
			Refresh(copy);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { _activeSelf = false, _hierActive = false };
			map[source] = copy;
			var from = (RectTransform)source.transform;
			var to = (RectTransform)copy.transform;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.sizeDelta = from.sizeDelta;

			foreach (var component in source._components.Where(c => !(c is Transform)))
			{
				var clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone._gameObject = copy;
				copy._components.Add(clone);
				map[component] = clone;
			}
			foreach (var child in from._children)
			{
				var childCopy = CopyTree(child.gameObject, map);
				childCopy._activeSelf = child.gameObject._activeSelf;
				childCopy.transform._parent = to;
				to._children.Add(childCopy.transform);
			}
			return copy;
		}

		/// <summary>Copies what Unity serializes: public and [SerializeField] fields, below the engine's own base classes.</summary>
		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && !field.IsInitOnly)
						field.SetValue(to, CopyValue(field.GetValue(from), map));
				}
			}
			if (from is Behaviour behaviour)
				((Behaviour)to).enabled = behaviour.enabled;
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null:
					return null;
				case Object obj:
					return map.TryGetValue(obj, out var mapped) ? mapped : obj;
				case Array array:
					var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
					for (int i = 0; i < array.Length; i++)
						copy.SetValue(CopyValue(array.GetValue(i), map), i);
					return copy;
			}
			var type = value.GetType();
			if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && !(value is IEnumerable))
			{
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, type, map);
				return copy;
			}
			return value;
		}
		#endregion
	}
}
