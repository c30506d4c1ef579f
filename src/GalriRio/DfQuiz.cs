/*
 * Runs a quiz board for the current grade and stage. Init filters and shuffles that stage's
 * quizzes into a queue, and MakeQuiz dequeues one, fills the board and starts it scrolling in.
 * Update slides QuestionRoot between y = HideHeight (hidden) and y = 0 (shown). Answers are
 * accepted only after the slide-in ends. OnClick_Answer scores the pick into
 * Scene_MainGame.StageInfo, plays an O or X mark, and 2.5 seconds after the mark finishes starts
 * the board scrolling out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Zensator.GalriRio
{
    public class DfQuiz : DfBaseObject
    {
        /// <summary>
        /// Inspector references for the board. Init clears the texts and marks, hides both answer
        /// layouts and parks QuestionRoot at HideHeight, which matches the fully hidden end of the
        /// scroll.
        /// </summary>
        [System.Serializable]
        public class NSetting
        {
            public Text QuestionText;
            public GameObject[] AnswerRoots = new GameObject[2];
            public Text[] AnswerType1Texts = new Text[4];
            public Image[] AnswerType2Images = new Image[2];
            public RectTransform QuestionRoot;
            /// <summary>
            /// Anchored y of the hidden board. Update multiplies it by a rate from 0 to 1, so 1
            /// means hidden and 0 means fully shown.
            /// </summary>
            public const float HideHeight = 850.0f;
            public Image[] OXImage = new Image[2];

            public void Init()
            {
                QuestionText.text = "";

                for (int i = 0; i < 4; i++)
                {
                    AnswerType1Texts[i].text = "";
                }

                for (int i = 0; i < 2; i++)
                {
                    AnswerRoots[i].SetActive(false);
                }

                for (int i = 0; i < 2; i++)
                {
                    OXImage[i].gameObject.SetActive(false);
                }

                Vector2 pos = QuestionRoot.anchoredPosition;
                pos.y = HideHeight;
                QuestionRoot.anchoredPosition = pos;
            }
        }

        public NSetting Setting = new NSetting();

        private DfDataInfo_Quiz _quizData;
        /// <summary>
        /// 1-based number of the correct button. For PICK quizzes it is remapped after the answers
        /// are shuffled.
        /// </summary>
        private int _answerIdx;

        /// <summary>
        /// All quizzes of the current stage, reshuffled to refill _quizDatas whenever that queue
        /// runs out.
        /// </summary>
        private List<DfDataInfo_Quiz> _tempQuizDatas = new List<DfDataInfo_Quiz>();
        private Queue<DfDataInfo_Quiz> _quizDatas = new Queue<DfDataInfo_Quiz>();
        private Queue<DfDataInfo_Quiz> _wrongQuizs = new Queue<DfDataInfo_Quiz>();

        /// <summary>
        /// True while a quiz is on the board. Update scrolls the board in while this is set and
        /// scrolls it out while it is clear.
        /// </summary>
        private bool _active = false;
        public bool Active { get { return _active; } }

        /// <summary>
        /// _isSelect opens answer input once the scroll-in ends. _delay is the easing time, and
        /// Update advances it only while _useScroll is set.
        /// </summary>
        private bool _isSelect = false;
        private float _delay = 0.0f;
        private bool _useScroll = false;

        public void Awake()
        {
        }

        public void OnEnable()
        {
            // Starts with the board hidden and marked inactive.
            _active = false;
            Setting.Init();
        }

        public void OnDisable()
        {
        }

        public void Init()
        {
            List<DfDataInfo_Quiz> tempDatas;
            // Quiz tables are keyed by 1-based grade. For a missing grade the method logs an error
            // and leaves the previous queue in place.
            if (DfDataInfoManager.QuizDatas.TryGetValue((int)DfNetDataCenter.Grade + 1, out tempDatas) == false)
            {
                Debug.LogError(string.Format("{0} is not valid !", DfNetDataCenter.Grade));
                return;
            }

            _tempQuizDatas.Clear();
            foreach (DfDataInfo_Quiz data in tempDatas)
            {
                // Stage numbers in the data are 1-based, so MainStage 0 matches Stage 1.
                if (data.Stage == (int)DfNetDataCenter.MainStage + 1)
                {
                    _tempQuizDatas.Add(data);
                }
            }
            _tempQuizDatas.Shuffle<DfDataInfo_Quiz>();

            _quizDatas.Clear();
            for (int i = 0; i < _tempQuizDatas.Count; i++)
            {
                _quizDatas.Enqueue(_tempQuizDatas[i]);
            }

            Debug.Log(string.Format("DfQuiz::Init - Grade [{0}]", DfNetDataCenter.Grade));
        }

        public void Update()
        {
            if (_active)
            {
                if (_useScroll)
                {
                    _delay += Time.deltaTime;
                    // The rate falls from 1 toward 0 as the eased value rises, moving y from 850
                    // down to 0. Once it reaches 0 the slide stops and answers open.
                    float rate = 1.0f - JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutCirc, _delay, 1.0f, 0.0f);
                    if (rate <= 0.0f)
                    {
                        rate = 0.0f;
                        _useScroll = false;
                        _isSelect = true;
                    }

                    Vector2 pos = Setting.QuestionRoot.anchoredPosition;
                    pos.y = rate * NSetting.HideHeight;
                    Setting.QuestionRoot.anchoredPosition = pos;
                }
            }
            else
            {
                if (_useScroll)
                {
                    _delay += Time.deltaTime;
                    // Hiding uses the eased value itself, so y climbs back toward HideHeight. At 1
                    // the value is clamped and the slide stops.
                    float rate = JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutCirc, _delay, 1.0f, 0.0f);
                    if (1.0f <= rate)
                    {
                        rate = 1.0f;
                        _useScroll = false;
                        // Answers stay closed while the board is hidden.
                        _isSelect = false;
                    }

                    Vector2 pos = Setting.QuestionRoot.anchoredPosition;
                    pos.y = rate * NSetting.HideHeight;
                    Setting.QuestionRoot.anchoredPosition = pos;
                }
            }
        }

        public void MakeQuiz()
        {
            // When every queued quiz has been used, the stage list is reshuffled and requeued, so
            // quizzes repeat in a new order. Init must have found at least one quiz; otherwise the
            // queue stays empty and Dequeue throws.
            if (_quizDatas.Count <= 0)
            {
                _tempQuizDatas.Shuffle<DfDataInfo_Quiz>();
                _quizDatas.Clear();
                for (int i = 0; i < _tempQuizDatas.Count; i++)
                {
                    _quizDatas.Enqueue(_tempQuizDatas[i]);
                }
            }

            _quizData = _quizDatas.Dequeue();
            // Zeroing _delay and setting both flags starts the scroll-in on the next Update.
            _delay = 0.0f;
            _active = true;
            _useScroll = true;

            Setting.QuestionText.text = _quizData.Question;
            // Turns literal backslash-n pairs from the data into line breaks.
            Setting.QuestionText.text = Setting.QuestionText.text.Replace("\\n", "\n");
            _answerIdx = _quizData.AnswerIndex;

            for (int i = 0; i < 2; i++)
            {
                Setting.AnswerRoots[i].SetActive(false);
            }
            // The quiz type's enum value picks which of the two answer layouts is shown.
            Setting.AnswerRoots[(int)_quizData.QuizType].SetActive(true);

            // Quiz Set
            switch (_quizData.QuizType)
            {
                case eQuizType.OX:
                    break;

                case eQuizType.PICK:
                    string[] answers = new string[4] { _quizData.CustomParam1, _quizData.CustomParam2, _quizData.CustomParam3, _quizData.CustomParam4 };
                    // AnswerIndex is a 1-based index into the four params. The correct text is
                    // saved before the shuffle and found again by comparison. Example: params
                    // A,B,C,D with AnswerIndex 2 give B; after a shuffle to D,A,B,C, B sits at i =
                    // 2, so _answerIdx becomes 3. If two params share the correct text, the last
                    // match wins.
                    string answer = answers[_quizData.AnswerIndex - 1];
                    answers.Shuffle<string>();
                    for (int i = 0; i < 4; i++)
                    {
                        Setting.AnswerType1Texts[i].text = answers[i];
                        if (string.Compare(answer, Setting.AnswerType1Texts[i].text) == 0)
                        {
                            _answerIdx = i + 1;
                        }
                    }

                    break;
            }
            JSoundManager.Instance.PlayEffectSync("18. QuizBoard", 1.5f);
        }

        public void OnClick_Answer(int answerNumber)
        {
            // Clicks are ignored until the scroll-in has finished and while any scroll runs. Both
            // answer branches clear _isSelect, so only the first valid click on a quiz is scored.
            if (!_isSelect || _useScroll)
            {
                return;
            }

            // answerNumber is the 1-based button index. It is also used to place the mark over the
            // clicked PICK text or OX image.
            bool isCorrect = (answerNumber == _answerIdx);
            Vector3 pos = Vector3.zero;
            switch (_quizData.QuizType)
            {
                case eQuizType.PICK:
                    pos = Setting.AnswerType1Texts[answerNumber - 1].transform.position;
                    break;
                case eQuizType.OX:
                    pos = Setting.AnswerType2Images[answerNumber - 1].transform.position;
                    break;
            }

            if (isCorrect)
            {
                JSoundManager.Instance.PlayEffectSync("18. CorrectAnswer");
                Scene_MainGame.StageInfo.CorrectAnswer += 1;

                _isSelect = false;
                // _delay is zeroed here, and Update advances it only while _useScroll is set. The
                // later scroll-out therefore starts from the beginning of the curve.
                _delay = 0.0f;

                Setting.OXImage[0].transform.position = pos;
                Setting.OXImage[0].gameObject.SetActive(true);
                Setting.OXImage[0].fillAmount = 0.0f;
                // The O mark fills in over 0.75 s. Two and a half seconds later it hides and the
                // board scrolls out. One second after the fill, a random character from 0 to 2 is
                // queued for talk, since Random.Range excludes the int upper bound.
                Setting.OXImage[0].DOFillAmount(1f, 0.75f)
                .OnComplete(() =>
                {
                    JScheduler.Instance.Schedule(2.5f, () =>
                    {
                        Setting.OXImage[0].gameObject.SetActive(false);
                        _active = false;
                        _useScroll = true;

                        JSoundManager.Instance.PlayEffectSync("18. QuizBoard", 1.5f);
                    });
                    JScheduler.Instance.Schedule(1.0f, () =>
                    {
                        DfTalkManager.Instance.AddCharacter((eCharacter)Random.Range(0, 3));
                    });
                });
            }
            else
            {
                JSoundManager.Instance.PlayEffectSync("18. WrongAnswer");
                Scene_MainGame.StageInfo.Wrong += 1;

                _isSelect = false;
                _delay = 0.0f;
                // A wrong pick is queued in _wrongQuizs. The X mark then shakes for 0.2 s
                // (strength 15, vibrato 30) before the same 2.5 s wait and scroll-out, and no
                // character is added.
                _wrongQuizs.Enqueue(_quizData);

                Setting.OXImage[1].transform.position = pos;
                Setting.OXImage[1].gameObject.SetActive(true);
                Setting.OXImage[1].transform.DOShakePosition(0.2f, 15.0f, 30)
                .OnComplete(() =>
                {
                    JScheduler.Instance.Schedule(2.5f, () =>
                    {
                        Setting.OXImage[1].gameObject.SetActive(false);
                        _active = false;
                        _useScroll = true;

                        JSoundManager.Instance.PlayEffectSync("18. QuizBoard", 1.5f);
                    });
                });
            }
        }
    }
}
