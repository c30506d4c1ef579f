/*
 * JScene is a child object that becomes the current scene when enabled and can own named group
 * objects. JSceneManager collects its JScene children in Awake, including inactive ones, and
 * deactivates all but the start scene. ChangeScene switches by deactivating the active scene and
 * activating the target. ActiveScene reads and writes the same static as JScene.Current.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zensator
{
	public class JScene : MonoBehaviour
	{
		public static JScene	Current;

		public string Name	{ get { return gameObject.name; } set { gameObject.name = value; } }
		protected Dictionary<string, GameObject>	_groupGameObjects		= new Dictionary<string, GameObject>();

		/// <summary>
		/// Any scene that gets enabled becomes Current, even outside ChangeScene.
		/// </summary>
		public virtual void OnEnable()	{ Current = this; }
		public virtual void OnDisable()	{}

		public void AddGroupGameObject(string groupName)
		{
			var go 					= new GameObject(groupName);
			go.transform.parent		= this.transform;

			// A repeated group name replaces the map entry, but the older object stays under the
			// scene.
			_groupGameObjects[groupName]	= go;
		}

		public GameObject GetGroupGameObject(string groupName)
		{
			if (_groupGameObjects.ContainsKey(groupName))
				return _groupGameObjects[groupName];

			return null;
		}

		public void AttachToGroup(string groupName, GameObject go)
		{
			var parent = GetGroupGameObject(groupName);
			// The group must have been added first, since a missing group yields a null parent.
			go.transform.parent	= parent.transform;
		}

		public void ClearGroups()
		{
			foreach (var go in _groupGameObjects.Values)
				GameObject.Destroy(go);

			_groupGameObjects.Clear();
		}
	}

	public class JSceneManager : MonoBehaviour
	{
		public static JSceneManager	Instance;

		public IDictionary<string, JScene>	Scenes		{ get { return _scenes; } }
		public JScene						ActiveScene	{ get => JScene.Current; set => JScene.Current = value; }
		public JScene						StartScene	{ get { return _startScene; } }

		public	IDictionary<string, JScene>	_scenes		= new Dictionary<string, JScene>();
		protected JScene					_startScene;

		public void Awake()
		{
			Instance = this;
			collect_scenes();
		}

		public virtual void Start()
		{
			if (StartScene != null)
				ChangeScene(StartScene).WrapErrors();
		}

		/// <summary>
		/// Scenes are keyed by their object name, so a second scene with the same name replaces the
		/// first.
		/// </summary>
		public void AddScene(JScene scene) => _scenes[scene.Name] = scene;

		public void RemoveScene(JScene scene)
		{
			if (null == scene) return;
			_scenes.TryRemove(scene.Name);
			Destroy(scene.gameObject);
		}
		
		public JScene FindScene(string key)
		{
			_scenes.TryGetValue(key, out JScene scene);
			return scene;
		}

		public JScene GetFirstScene() => _scenes.Values.FirstOrDefault();

		protected void collect_scenes()
		{
			JScene[] scenes = GetComponentsInChildren<JScene>(true);
			foreach (var scene in scenes)
				AddScene(scene);

			foreach (var scene in _scenes.Values)
			{
				// With StartScene null, every collected scene is deactivated.
				if (StartScene != scene)
					scene.gameObject.SetActive(false);
			}
		}

		public async Task<bool> ChangeScene(string scene_name, Action fun_changed = null, Action<float> fun_progress = null, bool use_fade = false) =>
			await ChangeScene(FindScene(scene_name), fun_changed, fun_progress, use_fade);

		/// <summary>
		/// Looks the scene up by type name, so the scene object's name must equal its class name.
		/// </summary>
		public async Task<bool> ChangeScene<T>(Action fun_changed = null, Action<float> fun_progress = null, bool use_fade = false) where T : JScene =>
			await ChangeScene(typeof(T).Name, fun_changed, fun_progress, use_fade);


		/// <returns>씬 체인지: true- 성공, false- 실패</returns>
		public async Task<bool> ChangeScene(JScene scene, Action fun_changed = null, Action<float> fun_progress = null, bool use_fade = false)
		{
			if (null == scene)
			{
				JLogger.WriteError("NULL scene");
				return false;
			}

			// Asking for the active scene only makes sure it is shown, and returns false.
			if (ActiveScene == scene)
			{
				ActiveScene.gameObject.SetActive(true);
				return false;
			}

			if (ActiveScene != null)
				ActiveScene.gameObject.SetActive(false);

			// Current is set here and again by the scene's OnEnable, both to the same scene.
			ActiveScene = scene;
			if (scene != null)
				scene.gameObject.SetActive(true);

			fun_changed?.Invoke();

			return true;
		}
	}
}
