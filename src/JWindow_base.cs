/*
 * Base for UI windows. It opens and closes the window and reports pointer presses as focus
 * requests through a static callback. It locks buttons for a time limit using coroutines keyed by
 * unique ids. It disables a group of sibling buttons that share a parent name. Static helpers
 * create, list and remove list items under a parent transform.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FlexFramework.Excel;

namespace Zensator 
{
	public class JWindow_base : JObject, IPointerDownHandler
	{
		#region Properties & Fields
		/// <summary>
		/// Static, so one handler list serves every window; raised from OnPointerDown when
		/// UsingFocusWindow is set.
		/// </summary>
		public static Action<JWindow_base> OnFocusWindow;

		public static string GuiPath { get; set; }
		public RectTransform RectTransform => GetComponent<RectTransform>();

		public bool BringToFront = true;
		public bool UsingFocusWindow = true;

		protected RectTransform		_rectTransform;
		#endregion

		#region Methods
		public virtual void Open() => gameObject.SetActive(true);

		/// <summary>
		/// With no window manager instance the call does nothing and the window stays open.
		/// </summary>
		public virtual void Close() => JWindowManager.Instance?.CloseWindow(this);

		/// <returns>false- 닫힘, true- 열림</returns>
		public virtual bool ToggleOpenClose()
		{
			// Returns the new active state, the opposite of the state read here.
			bool bActive = gameObject.activeSelf;
			gameObject.SetActive(!bActive);
			return !bActive;
		}

		/// <returns>false- 닫힘, true- 열림</returns>
		public virtual bool ToggleOpenClose(GameObject go)
		{
			bool bActive = go.activeSelf;
			go.SetActive(!bActive);
			return !bActive;
		}

		public override void Awake()
		{
			base.Awake();

			// SetPosition relies on this cached value, so it must not run before Awake.
			_rectTransform			= GetComponent<RectTransform>();
		}

		public virtual void SetPosition(Vector3 pos) => _rectTransform.anchoredPosition = pos;

		public virtual void RefreshData()	{}

		public virtual void FadeEnd() {}
		#endregion

		#region Button Overlap Helper
		const float DEFAULT_BUTTON_WAIT_TIME			= 10.0f;

		class OverlapInfo
		{
			public float	_wait_time;
			public Action	_error_action;
			public long		_coroutine_id;
		}

		Dictionary<long, Coroutine>	_overlap_coroutine	= new Dictionary<long, Coroutine>();

		public long ButtonLock(Action error_action = null) => ButtonLock(DEFAULT_BUTTON_WAIT_TIME, error_action);

		/// <summary>
		/// Disables every child button until ButtonUnlock is called with the returned id or
		/// wait_time passes. Locks share the same buttons, so ending any one of them re-enables all
		/// of them even while other locks remain.
		/// </summary>
		public virtual long ButtonLock(float wait_time, Action error_action = null)
		{
			long coroutine_id = JUtil.CreateUniqueId();
			_overlap_coroutine.Add(coroutine_id, StartCoroutine("OverlapButtonCoroutine", new OverlapInfo()
			{
				_wait_time = wait_time,
				_error_action = error_action,
				_coroutine_id = coroutine_id,
			}));

			return coroutine_id;
		}

		/// <returns>열린 버튼이 하나라도 있을경우 false, 모두 닫혔을경우 true</returns>
		public virtual bool ButtonUnlock(long coroutine_id, bool enable_button = true)
		{
			// A stopped lock skips its error action; false means a pending lock was found and
			// ended, true means the id was unknown or had already timed out.
			if (_overlap_coroutine.ContainsKey(coroutine_id))
			{
				StopCoroutine(_overlap_coroutine[coroutine_id]);

				if (enable_button)
					EnableButton();

				_overlap_coroutine.Remove(coroutine_id);
				return false;
			}

			return true;
		}

		IEnumerator OverlapButtonCoroutine(OverlapInfo overlap_info)
		{
			DisableButton();

			// On timeout the buttons come back, the error action runs and the id is dropped, so a
			// later ButtonUnlock with it returns true.
			yield return new WaitForSeconds(overlap_info._wait_time);

			EnableButton();
			overlap_info._error_action?.Invoke();
			_overlap_coroutine.Remove(overlap_info._coroutine_id);
		}
		#endregion

		#region GroupButton
		Dictionary<string, List<Button>> _button_groups = new Dictionary<string, List<Button>>();

		public void DisableButton()
		{
			foreach (var button in gameObject.GetComponentsInChildren<Button>())
				button.interactable = false;
		}

		public void EnableButton()
		{
			foreach (var button in gameObject.GetComponentsInChildren<Button>())
				button.interactable = true;
		}

		public void DisableGroupButton()
		{
			// The selected object's parent name picks the group, and the groups are rebuilt when
			// that name is missing. The selected object is expected to be a button inside this
			// window.
			if (EventSystem.current.currentSelectedGameObject == null)
				return;

			var go_parent = EventSystem.current.currentSelectedGameObject.transform.parent;
			if (_button_groups.ContainsKey(go_parent.name) == false)
				SetGroupButton();

			foreach (var button in _button_groups[go_parent.name])
				button.interactable = false;

			// Remembered so EnableGroupButton re-enables only this group.
			_disable_group_name = go_parent.name;
		}

		string _disable_group_name = null;

		public void EnableGroupButton()
		{
			if (_disable_group_name != null)
			{
				foreach (var button in _button_groups[_disable_group_name])
					button.interactable = true;
			}

			_disable_group_name = null;
		}

		public void SetGroupButton()
		{
			// Keyed by parent name, so separate parents with the same name form a single group.
			_button_groups.Clear();
			foreach (var button in gameObject.GetComponentsInChildren<Button>())
			{
				if (button.transform.parent == null)
					continue;

				var go_parent = button.transform.parent.gameObject;
				if (_button_groups.ContainsKey(go_parent.name) == false)
					_button_groups.Add(go_parent.name, new List<Button>());

				_button_groups[go_parent.name].Add(button);
			}
		}
		#endregion

		#region Event System
		public virtual void OnPointerDown(PointerEventData eventData) 
		{
			if (UsingFocusWindow)
				OnFocusWindow?.Invoke(this);
		}
		#endregion

		#region Control List Item
		public static void ClearListItem(Transform parentTM) => parentTM.DestroyAllChildren(false);

		public static T AddListItem<T>(GameObject prefab, Transform parentTM, bool resetTM = true) where T : JListItem_base
		{
			// SetParent keeps the world position, so resetTM is needed to zero the local position
			// and scale under the new parent.
			var go			= GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			var list_item	= go.GetComponent<T>();
			go.transform.SetParent(parentTM);

			if (resetTM)
			{
				go.transform.localPosition	= Vector3.zero;
				go.transform.localScale		= new Vector3(1, 1, 1);
			}

			return list_item;
		}

		public static IEnumerable<T> GetListItems<T>(Transform parentTM) where T : JListItem_base
		{
			// Yields lazily in child order, skipping children without a T component.
			for (int i = 0; i < parentTM.childCount; i++)
			{
				var item = parentTM.GetChild(i).GetComponent<T>();
				if (item != null)
					yield return item;
			}
		}

		public static void RemoveListItem<T>(Transform parentTM, Func<T, bool> pred) where T : JListItem_base
		{
			// Children lacking T or failing pred are left in place.
			for (int i = parentTM.childCount - 1; i >= 0; i--)
			{
				var item = parentTM.GetChild(i).GetComponent<T>();
				if (item != null && pred(item))
					GameObject.Destroy(item.gameObject);
			}
		}
		#endregion
	}
}
