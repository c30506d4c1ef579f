/*
 * Runs a timed block-clearing stage. On enable it resets popups and stage counters (a 180 second
 * timer), clamps the grade to Es3..Es6, sets up DfLevel and DfQuiz, and holds game time at zero
 * until the start popup's OK. Update runs the timer, hint timing and clicks on a clock scaled by
 * TimeScale rather than by Unity's Time.timeScale. A click raycasts to a block and asks Level to
 * destroy it. Every fifth combo opens a quiz. Help and pause freeze time until Continue. Home
 * saves stars for logged-in users and returns to the lobby's sub stage list.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Zensator;

namespace Zensator.GalriRio
{
    // 메인게임 씬
    public class DfScene_MainGame : JScene
    {
        public NSetting                         Setting = new NSetting();
        public NStageInfo                       StageInfo = new NStageInfo();

        /// <summary>
        /// Static so other scripts can read the scaled clock; SetTimeScale sets it and tells
        /// listeners, while Unity's Time.timeScale stays at 1.
        /// </summary>
        public static float                     TimeScale;
        /// <summary>
        /// Extra factor applied only to the countdown, on top of TimeScale; reset to 1 on enable.
        /// </summary>
        public static float                     TimerTimeScale;
        public static float                     DeltaTime;
        public static float                     TimerDeltaTime;

        private bool                            _gameStart;

        public                                  DfLevel Level;
        public                                  DfQuiz Quiz;

        // Awake
        public void Awake()
        {
            // Falls back to components on the same GameObject when none are assigned in the
            // inspector.
            if (null == Level)
            {
                Level = GetComponent<DfLevel>();
            }
            if (null == Quiz)
            {
                Quiz = GetComponent<DfQuiz>();
            }
        }

        //-- OnEnable
        public override void OnEnable()
        {
            JSoundManager.Instance.PlayBGM("18. InGame");

            // 타임 스케일 초기화
            Time.timeScale = 1;
            TimerTimeScale = 1f;
            _gameStart = false;

            base.OnEnable();
            // Game time stays frozen while the start popup shows; OnClick_OK sets it back to 1.
            SetTimeScale(0f);

            // Hides the lobby UI before this scene's own popups and the start popup are shown.
            DfRoot.Instance.Manager.Lobby.Setting.Init(false);
            Setting.Init(true);
            StageInfo.Init(true);

            // Grades below Es3 become Es3 and above Es6 become Es6, before Level and Quiz are set
            // up.
            if (DfNetDataCenter.Grade < eGrade.Es3)
                DfNetDataCenter.Grade = eGrade.Es3;
            else if (eGrade.Es6 < DfNetDataCenter.Grade)
                DfNetDataCenter.Grade = eGrade.Es6;

            Level.Init();
            Quiz.Init();

            // Built after Level.Init, so the text shows the minimum block count as Level holds it
            // then.
            Setting.PopupStart_Text.text = string.Format("<color=red>동일 색상의 블럭</color>이 <color=blue>{0}개</color> 이상 붙어있으면\n클릭 시 터집니다.", Level.MinDestroyBlockCount);

            DfRoot.Instance.FadeIn();
        }

        public override void OnDisable()
        {
            // Removes every block, hides all popups and resets Unity's time scale when the scene
            // is left.
            Level.DestroyAll();

            Setting.Init(false);

            Time.timeScale = 1;
        }

        // Update
        public void Update()
        {
            // With TimeScale 0 both values are 0, so timer and hints freeze. With both scales 1
            // and a 0.016 s frame, the timer loses 0.016.
            DeltaTime = Time.deltaTime * TimeScale;
            TimerDeltaTime = DeltaTime * TimerTimeScale;
            StageInfo.Time -= TimerDeltaTime;
            // At zero the timer is clamped, the result popup is opened once, and every later frame
            // returns here, so no more clicks are handled.
            if (StageInfo.Time <= 0)
            {
                StageInfo.Time = 0;
                if (Setting.Popup_Result.gameObject.activeSelf == false)
                {
                    Setting.Popup_Result.gameObject.SetActive(true);
                }
                return;
            }

            // While a quiz runs the timer keeps counting, but hints are cleared each frame and
            // clicks are ignored.
            if (true == Quiz.Active)
            {
                Level.ResetHintBlock();
                return;
            }


            // 블럭 선택

            StageInfo.HintDelay += DeltaTime;
            // HintDelay grows with DeltaTime, not the timer clock; after more than 10 seconds
            // without a click a hint is shown and the count restarts.
            if (StageInfo.HintDelay > NStageInfo.HintTime)
            {
                StageInfo.HintDelay = 0f;

                Level.ShowHintBlock();
            }
            // A click restarts the hint count and clears any hint, even if it hits no block.
            if (canPicking() == true && Input.GetMouseButtonDown(0))
            {
                StageInfo.HintDelay = 0f;
                Level.ResetHintBlock();

                Vector3 worldPoint = DfRoot.Instance.UnityCamera.ScreenToWorldPoint(Input.mousePosition);
                // A raycast with a zero direction returns the 2D collider under the clicked world
                // point.
                RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);

                if (null != hit.collider)
                {
                    DfBlock block = hit.collider.gameObject.GetComponent<DfBlock>();
                    // Stone blocks cannot be clicked away.
                    if (null != block && block.IsStoneBlock == false)
                    {
                        Level.DestroyBlock(block);
                    }
                }
            }
        }

        // canPicking
        private bool      canPicking() 
            => !Setting.Popup_Start.activeSelf && !Setting.Popup_ComingSoon.activeSelf &&
                !Setting.Popup_Help.activeSelf && !Setting.Popup_Pause.activeSelf &&
                !Setting.Popup_RegenerateBlock.activeSelf && !DfTalkManager.Instance.Setting.TextFrameImage.gameObject.activeSelf;

        /// <summary>
        /// Broadcasts each change as "OnChangeTimeScale" so listeners follow pauses and resumes.
        /// </summary>
        public void SetTimeScale(float timeScale)
        {
            TimeScale = timeScale;
            JEventHandler.ExecuteEvent<float>("OnChangeTimeScale", TimeScale);
        }

        // GetCombo
        public int GetCombo()
        {
            return StageInfo.Combo;
        }

        // AddCombo
        public int AddCombo()
        {
            StageInfo.Combo++;
            // MaxCombo keeps the highest combo reached.
            StageInfo.MaxCombo = Mathf.Max(StageInfo.Combo, StageInfo.MaxCombo);

            // A quiz opens at combos 5, 10, 15 and so on. If one is already open at 5, the next
            // chance is 10.
            if (StageInfo.Combo % NStageInfo.MakeQuizItv == 0 && Quiz.Active == false)
            {
                Quiz.MakeQuiz();
            }

            return StageInfo.Combo;
        }

        // ResetCombo
        public void ResetCombo()
        {
            // Only the running combo resets; MaxCombo is kept.
            StageInfo.Combo = 0;
        }

        /* 버튼 이벤트 */
        // OnClick_OK
        public void OnClick_OK()
        {
            Setting.Popup_Start.SetActive(false);
            SetTimeScale(1f);
            // Help and pause stay blocked until this flag is set.
            _gameStart = true;
        }

        // OnClick_Help
        public void OnClick_Help()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Help");
            // Ignored before the game starts or while the popup is already open.
            if (false == _gameStart || Setting.Popup_Help.activeSelf == true)
                return;
            SetTimeScale(0f);
            Setting.Popup_Help.SetActive(true);
        }

        // OnClick_Pause
        public void OnClick_Pause()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Pause");
            if (false == _gameStart || Setting.Popup_Pause.activeSelf == true)
                return;
            SetTimeScale(0f);
            // The blur is placed at the sibling index just before the pause popup's.
            DfRoot.Instance.SetUIBlur(true, Setting.PostMainGame.transform, Setting.Popup_Pause.transform.GetSiblingIndex() - 1, 5f);
            Setting.Popup_Pause.SetActive(true);
        }

        // OnClick_Continue
        public void OnClick_Continue(int index)
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Continue");
            // 1 closes help, 2 pause, 3 coming soon. Any other index, or a popup already hidden,
            // does nothing; otherwise time resumes and blur turns off.
            if (0 >= index)
                return;

            GameObject go = null;
            switch (index)
            {
                case 1:
                    go = Setting.Popup_Help;
                    break;
                case 2:
                    go = Setting.Popup_Pause;
                    break;
                case 3:
                    go = Setting.Popup_ComingSoon;
                    break;
            }

            if (null == go || go.activeSelf == false)
                return;

            SetTimeScale(1f);
            DfRoot.Instance.SetUIBlur(false, null, 0, 5f);
            go.SetActive(false);
        }

        // OnClick_Exit
        public void OnClick_Exit()
        {
            OnClick_BackHome();
        }

        // BackHome
        public void OnClick_BackHome()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "BackHome");
            // Guests skip saving stars, but the star count is reset for everyone.
            if (!NetworkManager.isGuestLogin)
            {
                //별 갯수 저장
                StarDataManager.Instance.CheckNewRecord((int)DfNetDataCenter.Grade, (int)DfNetDataCenter.MainStage, (int)DfNetDataCenter.SubStage, DfScoreGroup.starCnt);
            }
            DfScoreGroup.starCnt = 0;

            DfRoot.Instance.FadeOut(async () =>
            {
                // The sub stage list opens only after the awaited scene change completes.
                await  JSceneManager.Instance.ChangeScene<DfScene_Lobby>();
                DfRoot.Instance.Manager.Lobby.Setting.ActivePopup(DfScene_Lobby.ePopupType.SubStageSelect);
            });
        }

        // OnClick_OpenComingSoon
        public void OnClick_OpenComingSoon()
        {
            // Does not pause time, but its popup blocks clicks until closed.
            Setting.Popup_ComingSoon.SetActive(true);
        }

        // OnClick_CloseComingSoon
        public void OnClick_CloseComingSoon()
        {
            Setting.Popup_ComingSoon.SetActive(false);
        }

        //-- NSetting
        [System.Serializable]
        public class NSetting
        {
            public GameObject                   PostMainGame;
            public Transform                    ComboRoot;
            public GameObject                   ComboPrefab;
            public GameObject                   Popup_RegenerateBlock;
            public DfPopup_Result               Popup_Result;
            public GameObject                   Popup_Help;
            public GameObject                   Popup_Pause;
            public GameObject                   Popup_Start;
            public Text                         PopupStart_Text;
            public GameObject                   Popup_ComingSoon;


            // Init
            public void Init(bool start)
            {
                // Hides everything; start true then shows PostMainGame and the start popup.
                PostMainGame.SetActive(false);
                Popup_RegenerateBlock.SetActive(false);
                Popup_Result.gameObject.SetActive(false);
                Popup_Help.SetActive(false);
                Popup_Pause.SetActive(false);
                Popup_Start.SetActive(false);
                Popup_ComingSoon.SetActive(false);

                if (start == true)
                {
                    PostMainGame.SetActive(true);
                    Popup_Start.SetActive(true);
                }
            }
        }

        //-- NStageInfo
        [System.Serializable]
        public class NStageInfo
        {
            public float                        Time;
            public float                        HintDelay;      //힌트 연출을 위한 
            public int                          PrevScore;
            public int                          Score;
            public int                          Combo;
            public int                          MaxCombo;
            public int                          CorrectAnswer;
            public int                          Wrong;
            public float                        ScoreRate = 1f;

            /// <summary>
            /// AddCombo opens a quiz at every multiple of this combo count.
            /// </summary>
            public const int                    MakeQuizItv = 5;

            public const float                  HintTime = 10f;
            /// <summary>
            /// Starting timer in seconds, used by Init.
            /// </summary>
            public const float                  RemainTime = 180f;

            // Init
            public void             Init(bool start)
            {
                // Resets the timer to RemainTime and zeroes every score, combo and answer counter;
                // ScoreRate goes back to 1.
                Time = RemainTime;
                HintDelay = 0f;
                Combo = MaxCombo = 0;
                PrevScore = Score = 0;
                CorrectAnswer = 0;
                Wrong = 0;
                ScoreRate = 1f;
            }
        }
    }
}
