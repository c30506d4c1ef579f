/*
 * Animates the in-game score display. A repeating scheduled callback eases the shown score from
 * the stage's previous score to its current one, fills the main gauge from it and lights star
 * thresholds in order. A second tracking gauge catches up with the main gauge after a short pause.
 * OnUpdateScore, fired through the event handler while the object is enabled, restarts the easing
 * and the tracking. Start creates the callback, OnDisable stops it and OnEnable restarts it.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Zensator.GalriRio
{
    public class DfScoreGroup : MonoBehaviour
    {
        // Inspector
        public Text ScoreText;
        public Image GaugeMain;
        public Image GaugeTracking;
        public Image[] StarImages;

        private static Color s_starDefaultColor = new Color(50.0f / 255.0f, 50.0f / 255.0f, 50.0f / 255.0f, 1.0f);
        private static Color s_starTargetColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        // Member
        private JScheduledEvent _scoreSE;
        private int _goalScore;
        private float _lerpDelay;
        private int _starIdx;

        private bool _isTracking;
        private float _trackingItv;
        private float _trackingDelay;

        /// <summary>
        /// Static, so all instances share it, and OnEnable does not reset it. It counts lit stars.
        /// </summary>
        public static int starCnt = 0;

        public void OnEnable()
        {
            _goalScore = 0;
            _lerpDelay = 0.0f;

            _isTracking = false;
            _trackingItv = 0.0f;
            _trackingDelay = 0.0f;

            GaugeMain.fillAmount = 0.0f;
            GaugeTracking.fillAmount = 0.0f;

            _starIdx = 0;
            for (int i = 0; i < 3; i++)
            {
                StarImages[i].color = s_starDefaultColor;
            }

            // _scoreSE is null on the first enable because Start creates it afterwards. On later
            // enables the stopped callback is restarted.
            if (_scoreSE != null)
            {
                _scoreSE.Repeat();
            }

            JEventHandler.RegisterEvent("OnUpdateScore", OnUpdateScore);
        }

        public void OnDisable()
        {
            if (_scoreSE != null)
            {
                _scoreSE.Stop();
            }

            JEventHandler.UnregisterEvent("OnUpdateScore", OnUpdateScore);
        }

        public void Start()
        {
            DfScene_MainGame.NStageInfo stageInfo = DfRoot.Instance.Manager.MainGame.StageInfo;

            var levelInfo = DfNetDataCenter.GetCurrentLevelInfo();

            _scoreSE = JScheduler.Instance.Repeat(DfScene_MainGame.DeltaTime, () =>
            {
                // The text shows the value computed on the previous tick, so it lags one tick
                // behind the gauge.
                ScoreText.text = _goalScore.ToString();

                // Progress is scaled by TimeScale, so the count freezes while TimeScale is 0.
                _lerpDelay += DfScene_MainGame.DeltaTime * DfScene_MainGame.TimeScale;
                _goalScore = (int)Mathf.Lerp(stageInfo.PrevScore, stageInfo.Score, JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutCirc, _lerpDelay, 1.0f, 0.0f));

                // Example: a score of 300 against a MaxGaugeScore of 1000 gives 0.3. Scores above
                // the maximum stay at 1.
                float fillAmount = Mathf.Min(_goalScore / (float)levelInfo.MaxGaugeScore, 1.0f);
                GaugeMain.fillAmount = fillAmount;

                // Only the next unlit star is checked, so at most one star lights per tick even
                // when several thresholds are passed.
                if ((_starIdx < 3) && levelInfo.StarGoalScores[_starIdx] <= _goalScore)
                {
                    StarImages[_starIdx].DOColor(s_starTargetColor, 1.0f);

                    var effect = DfEffectManager.Instance.Add<DfEffectBase>(DfEffectManager.Instance.Prefabs.StarGoal, null);
                    effect.transform.position = StarImages[_starIdx++].transform.position;

                    starCnt++;
                }

                if (_isTracking)
                {
                    // The tracking gauge waits until more than 0.5 s of scaled time has passed. It
                    // then eases toward the main fill with a fixed 1/60 step per tick. Once the
                    // main fill is at or below it, it snaps to the main fill and tracking ends.
                    if (0.5f < _trackingItv)
                    {
                        _trackingDelay += (1.0f / 60.0f) * DfScene_MainGame.TimeScale;
                        GaugeTracking.fillAmount = Mathf.Lerp(GaugeTracking.fillAmount, GaugeMain.fillAmount, JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutCirc, _trackingDelay, 1.0f, 0.0f));

                        if (GaugeMain.fillAmount <= GaugeTracking.fillAmount)
                        {
                            _isTracking = false;
                            _trackingItv = 0.0f;
                            _trackingDelay = 0.0f;
                            GaugeTracking.fillAmount = GaugeMain.fillAmount;
                        }
                    }
                    else
                    {
                        _trackingItv += DfScene_MainGame.DeltaTime * DfScene_MainGame.TimeScale;
                    }
                }
            });
        }

        public void OnUpdateScore()
        {
            // Restarts the score ease and the tracking pause for the new score.
            _lerpDelay = 0.0f;

            _isTracking = true;
            _trackingItv = 0.0f;
            _trackingDelay = 0.0f;
        }
    }
}
