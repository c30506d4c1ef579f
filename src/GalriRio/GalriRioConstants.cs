/*
 * Holds shared sound names, event keys and block sorting orders, and gives scene objects shortcut
 * properties that reach the root singleton and its managers.
 */
using UnityEngine;

namespace Zensator.GalriRio
{
	public class DfBase : MonoBehaviour
	{
		public const string LobbyBGMName = "18. Lobby";
		public const string InGameBGMName = "18. InGame";
		public const string ButtonSound1 = "ButtonClick3";
		public const string CorrectAnswerSound1 = "18. CorrectAnswer";
		public const string WrongAnswerSound1 = "18. WrongAnswer";
		public const string DestroyDefaultBlockSound1 = "DestroyBlock";
		public const string DestroyBombBlockSound1 = "Bomb";
		public const string CantDestroyBlockSound1 = "WrongBlock";
		public const string QuizBoardSound1 = "18. QuizBoard";

		/// <summary>
		/// Event keys are plain strings, so a sender and a listener must use the same constant to
		/// match.
		/// </summary>
		public const string OnClickButton = "OnClickButton";
		public const string OnUpdateScore = "OnUpdateScore";
		public const string OnActiveAbnormal = "OnActiveAbnormal";
		public const string OnChangeTimeScale = "OnChangeTimeScale";

		/// <summary>
		/// The background sorts at 2 and the main block at 3, so the block is drawn over its
		/// background.
		/// </summary>
		public const int BlockBGSortingOrder		= 2;
		public const int BlockMainSortingOrder		= 3;
	}

	public class DfBaseObject : MonoBehaviour
	{
		/// <summary>
		/// Each shortcut resolves through DfRoot.Instance on every read, so none of them work
		/// before that instance exists.
		/// </summary>
		public DfRoot						Root				=> DfRoot.Instance;
		public JSceneManager				SceneManager		=> Root.Manager.SceneManager;
		public DfRoot.NResourceSetting		Resources			=> Root.ResourceSetting;
		public DfScene_Lobby				Scene_Lobby			=> Root.Manager.Lobby;
		public DfScene_MainGame				Scene_MainGame		=> Root.Manager.MainGame;
		public Camera 						Camera				=> Root.UnityCamera;
	}
}
