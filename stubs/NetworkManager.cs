// Stand-in for the school platform's sign-in and score service (NetworkManager), which is not
// rebuilt: it signs in as a guest and records and prints what the game reports. The host's
// `--signed-in` option stands for the platform's own sign-in of a pupil before the game starts.
using System.Collections.Generic;
using UnityEngine;

public static class NetworkManager
{
	public static bool isLogin;
	public static bool isGuestLogin = true;
	/// <summary>Stage clears reported, as [grade, main stage, sub-stage].</summary>
	public static readonly List<int[]> StageClears = new List<int[]>();

	public static void Login()
	{
		isLogin = true;
		isGuestLogin = true;
		Debug.Log("NetworkManager: guest sign-in");
	}

	public static void StageClear(int grade, int mainStage, int subStage)
	{
		StageClears.Add(new[] { grade, mainStage, subStage });
		Debug.Log($"NetworkManager: stage clear {grade}-{mainStage}-{subStage}");
	}

	public static void QuitGame(bool quit) => Debug.Log("NetworkManager: quit game " + quit);
}
