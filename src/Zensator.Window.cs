using UnityEngine;

namespace Zensator
{
	public class JObject : MonoBehaviour
	{
		public virtual void Awake() {}
	}

	public class JListItem_base : MonoBehaviour
	{
	}

	/// <summary>
	/// The scene's window manager; PostCanvas is the canvas the windows and game UI sit on.
	/// </summary>
	public class JWindowManager : MonoBehaviour
	{
		public static JWindowManager	Instance;

		public Canvas					PostCanvas;

		public void Awake()
		{
			Instance = this;
		}

		public void CloseWindow(JWindow_base window)
		{
			window.gameObject.SetActive(false);
		}
	}
}
