// Stand-in for the async/await helpers for Unity (AwaitExtensions): WrapErrors, and awaiting a
// WaitForSeconds on the engine stand-in's frames.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

public static class AwaitExtensions
{
	/// <summary>Awaits the task so that a failure is logged, not lost.</summary>
	public static async void WrapErrors(this Task task)
	{
		try { await task; }
		catch (Exception e) { Debug.LogError(e); }
	}

	public static WaitForSecondsAwaiter GetAwaiter(this WaitForSeconds wait) => new WaitForSecondsAwaiter(wait.m_Seconds);

	/// <summary>Resumes after that much scaled game time, on the frame loop.</summary>
	public class WaitForSecondsAwaiter : INotifyCompletion
	{
		float _left;

		internal WaitForSecondsAwaiter(float seconds) { _left = seconds; }

		public bool IsCompleted => false;
		public void GetResult() {}

		public void OnCompleted(Action continuation) => Engine.AddTicker(() =>
		{
			_left -= Time.deltaTime;
			if (0.0f < _left)
				return true;
			continuation();
			return false;
		});
	}
}
