// Stand-in for DOTween (DG.Tweening): tweens that run on the engine stand-in's frames, on scaled
// game time, moving each property from where it is to its target; only the calls the game makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Unset, Linear, InQuad, OutQuad, InCirc }

	public class Tween
	{
		public TweenCallback onComplete;
		internal Sequence _sequence;
		internal bool _complete;

		internal void Complete()
		{
			_complete = true;
			onComplete?.Invoke();
			_sequence?.MemberComplete();
		}
	}

	public class Tweener : Tween
	{
		readonly float _duration;
		readonly Action<float> _apply;
		float _elapsed;
		internal Ease _ease = Ease.OutQuad;

		internal Tweener(float duration, Action<float> apply)
		{
			_duration = duration;
			_apply = apply;
			Engine.AddTicker(Tick);
		}

		bool Tick()
		{
			_elapsed += Time.deltaTime;
			float t = _duration <= 0.0f ? 1.0f : Math.Min(1.0f, _elapsed / _duration);
			_apply(Evaluate(t));
			if (t < 1.0f)
				return true;
			Complete();
			return false;
		}

		float Evaluate(float t) => _ease switch
		{
			Ease.Linear => t,
			Ease.InQuad => t * t,
			Ease.InCirc => 1.0f - (float)Math.Sqrt(1.0f - t * t),
			_ => t * (2.0f - t),
		};
	}

	/// <summary>Joined tweens run together; the sequence completes once all of them have.</summary>
	public class Sequence : Tween
	{
		readonly List<Tween> _members = new List<Tween>();

		/// <summary>
		/// Join here only links the tween for completion, and each member keeps running on its own
		/// from creation. In DOTween, a sequence takes over its members' playback instead.
		/// </summary>
		public Sequence Join(Tween tween)
		{
			_members.Add(tween);
			tween._sequence = this;
			return this;
		}

		internal void MemberComplete()
		{
			if (!_complete && _members.All(m => m._complete))
				Complete();
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() => new Sequence();
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tweener
		{
			tween._ease = ease;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}
	}

	public static class ShortcutExtensions
	{
		static float Lerp(float from, float to, float t) => from + (to - from) * t;

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			float from = target.color.a;
			return new Tweener(duration, t => target.color = new Color(target.color.r, target.color.g, target.color.b, Lerp(from, endValue, t)));
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			var from = target.color;
			return new Tweener(duration, t => target.color = new Color(Lerp(from.r, endValue.r, t), Lerp(from.g, endValue.g, t), Lerp(from.b, endValue.b, t), Lerp(from.a, endValue.a, t)));
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			float from = target.fillAmount;
			return new Tweener(duration, t => target.fillAmount = Lerp(from, endValue, t));
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
		{
			float from = target.position.y;
			return new Tweener(duration, t => { var p = target.position; p.y = Lerp(from, endValue, t); target.position = p; });
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			float from = target.anchoredPosition.x;
			return new Tweener(duration, t => { var p = target.anchoredPosition; p.x = Lerp(from, endValue, t); target.anchoredPosition = p; });
		}

		/// <summary>Shakes with a fading swing and ends where it started.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato)
		{
			var from = target.position;
			// This shake moves only along x on a fading sine, while DOTween's shake moves in
			// random directions.
			return new Tweener(duration, t => target.position = from + new Vector3(strength * (1.0f - t) * (float)Math.Sin(t * vibrato * Math.PI), 0, 0)).SetEase(Ease.Linear);
		}

		/// <summary>Types the text out over the duration.</summary>
		public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
		{
			endValue ??= "";
			return new Tweener(duration, t => target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * t))).SetEase(Ease.Linear);
		}
	}
}
