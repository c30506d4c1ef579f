/*
 * Shows the main game's remaining stage time each frame as minutes and two-digit seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.GalriRio
{
    public class DfTimerGroup : MonoBehaviour
    {
        // Inspector
        public Text TimerText;
        public RectTransform TimerRectTransform;

        private System.Action<float> _updateAction;

        public void OnEnable()
        {
        }

        public void OnDisable()
        {
        }

        public void Update()
        {
            float timeValue = DfRoot.Instance.Manager.MainGame.StageInfo.Time;
            // At zero or below, the text keeps its last value.
            if (timeValue <= 0.0f)
            {
                return;
            }

            // Example: 125.7 truncates to 125, giving "2 : 05", and 120 gives "2 : 00".
            int timeValInt = (int)timeValue;

            string minute = (timeValInt / 60).ToString();
            string second;
            int sec = (timeValInt % 60);
            if (sec < 10)
            {
                second = (sec == 0) ? "00" : string.Concat("0", sec);
            }
            else
            {
                second = sec.ToString();
            }

            TimerText.text = string.Concat(minute, " : ", second);
        }
    }
}
