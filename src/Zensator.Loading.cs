/*
 * Loading window that registers itself as Instance on Awake and resets its bar to zero whenever
 * enabled. It shows a 0 to 1 progress value as a whole percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Zensator
{
	public class JWindow_Loading : JWindow_base 
	{
		public static JWindow_Loading	Instance;

		public Slider	LoadingSlider;
		public Text		LoadingPercent;

		public override void Awake() 
		{
			base.Awake();
			Instance = this;
		}

		public void OnEnable()
		{
			LoadingSlider.value		= 0.0f;
			LoadingPercent.text		= "0 %";
		}

		public void SetProgress(float progress)
		{
			LoadingSlider.value		= progress;
			// A progress of 0.456 shows as "46 %".
			LoadingPercent.text		= string.Format("{0:0} %", progress * 100.0f);
		}
	}
}
