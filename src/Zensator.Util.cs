using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensator
{
	public enum eEaseCurveType
	{
		Linear,
		EaseOutCirc,
	}

	public static class JUtil
	{
		static long _last_unique_id;

		public static long CreateUniqueId() => ++_last_unique_id;

		/// <summary>
		/// The stage number in the page address's query, e.g. "?stage=2" gives 2; 0 when none.
		/// </summary>
		public static int GetStageInUrl()
		{
			string url		= Application.absoluteURL ?? "";
			int query		= url.IndexOf('?');
			if (query < 0)
				return 0;

			foreach (var pair in url.Substring(query + 1).Split('&'))
			{
				var parts = pair.Split('=');
				if (parts.Length == 2 && parts[0] == "stage" && int.TryParse(parts[1], out int stage))
					return stage;
			}
			return 0;
		}

		/// <summary>
		/// 0 until the delay has passed, rising to exactly 1 at the end of the duration.
		/// </summary>
		public static float GetEaseCurveValue(eEaseCurveType type, float time, float duration, float delay)
		{
			float t = duration <= 0.0f ? 1.0f : Math.Clamp((time - delay) / duration, 0.0f, 1.0f);
			switch (type)
			{
			case eEaseCurveType.EaseOutCirc:
				return (float)Math.Sqrt(1.0f - (t - 1.0f) * (t - 1.0f));
			default:
				return t;
			}
		}
	}

	public static class JLogger
	{
		public static void WriteError(string message) => Debug.LogError(message);
	}

	public static class JExtensions
	{
		/// <summary>
		/// Shuffles in place through UnityEngine.Random, so a seed repeats the order.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; 0 < i; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
		}

		public static bool TryRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.Remove(key);

		public static void DestroyAllChildren(this Transform parent, bool immediate)
		{
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				if (immediate)
					UnityEngine.Object.DestroyImmediate(parent.GetChild(i).gameObject);
				else
					UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
			}
		}
	}
}
