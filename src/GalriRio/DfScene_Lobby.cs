/*
 * Lobby scene controller that walks the player through a chain of popups: login, grade select,
 * main stage select and sub stage select, with my-info and rank panels on top.
 * NSetting.ActivePopup hides every popup and shows one, while SetActive calls open or close a
 * single panel over the others. Each step writes into static DfNetDataCenter fields in turn:
 * Grade, then MainStage, then SubStage. The sub stage click then fades out and loads
 * DfScene_MainGame. Every button handler first raises an "OnClickButton" event with a label for
 * that button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Zensator;

namespace Zensator.GalriRio
{
    // 로비 씬
    public class DfScene_Lobby : JScene
    {
        //-- 필드
        private static DfScene_Lobby   instance;


        //-- 프로퍼티
        public static DfScene_Lobby    Instance { get { return instance; } }

        //-- 본문
        // Awake
        public void Awake()
        {
            DfNetDataCenter.ResetStageInfo();
            instance = this;
        }

        //-- OnEnable
        public override void OnEnable()
        {
            JSoundManager.Instance.PlayBGM("18. Lobby");
            base.OnEnable();
            // Hides the main game scene's UI, then shows this scene's PostLobby with all its
            // popups still hidden.
            DfRoot.Instance.Manager.MainGame.Setting.Init(false);
            Setting.Init(true);
            LoginInfo.Reset();
            DfRoot.Instance.FadeIn();
        }

        //-- OnDisable
        public override void OnDisable()
        {
            base.OnDisable();
            // Hides all lobby UI again and turns the UI blur off when the scene is left.
            Setting.Init(false);
            DfRoot.Instance.SetUIBlur(false);
        }

        //-- Start
        public void Start()
        {
            // The URL gives a 1-based stage, stored 0-based: URL stage 2 becomes value 1.
            // OnClick_GradeSelect later checks this value to jump straight to sub stage select.
            DfNetDataCenter.MainStage = (eMainStage)(JUtil.GetStageInUrl() - 1);
        }

        // SetPopup
        public void         SetPopup(bool active, ePopupType popupType)
        {
            // Unlike ActivePopup, this toggles only the named popup and leaves the rest as they
            // are.
            Setting.Popups[(int)popupType].SetActive(active);
        }

        // OnClick_GameStart
        public void OnClick_GameStart()
        {
            // A guest login is started only when no login exists; the grade select popup opens
            // either way.
            if (NetworkManager.isLogin == false)
            {
                NetworkManager.Login(); //게스트 로그인 설정
            }
            JEventHandler.ExecuteEvent<string>("OnClickButton", "GameStart");

            Setting.ActivePopup(ePopupType.GradeSelect);
        }

        // OnClick_GameFinish
        public void OnClick_GameFinish()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "GameFinish");
            NetworkManager.QuitGame(true);


            // Application.Quit does nothing inside the Unity editor, so there only the network
            // quit call takes effect.
            Application.Quit();
        }

        // OnClick_LoginClose
        public void OnClick_LoginClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "LoginClose");
            LoginInfo.Reset();
            DfRoot.Instance.SetUIBlur(false);
        }

        // OnClick_Login
        public async void OnClick_Login()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Login");

            // The typed id and password are copied into the shared user record.
            DfNetDataCenter.User.UserID = LoginInfo.Id.text;
            DfNetDataCenter.User.Password = LoginInfo.Password.text;

            // 로그인 Error가 났을 때를 대비하여 슬롯 진입 값을 임시테스트로 세팅
            DfNetDataCenter.User.SchoolName = "00초등학교";
            // Random.Range with int arguments excludes the upper bound, so this yields 2, 3 or 4,
            // the 0-based grades 3 to 5.
            DfNetDataCenter.User.Grade = Random.Range(2, 5);           //랜덤 항목 - 3학년 부터 5학년
            // The shared grade takes the same 0-based value, so the stage tables are read for that
            // grade.
            DfNetDataCenter.Grade = (eGrade)DfNetDataCenter.User.Grade;

            // Declared async void, so a UI button can call it but no caller can await it or see
            // its errors.
            await new WaitForSeconds(0.5f);
        }

        // OnClick_GuestLogin
        public void OnClick_GuestLogin()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "GuestLogin");
            // Ignored while grade select is already showing.
            if (Setting.Popups[(int)ePopupType.GradeSelect].activeSelf == true)
                return;

            // Guest login uses the fixed id "Guest" and an empty password.
            LoginInfo.IsGuest              = true;
            DfNetDataCenter.User.UserID    = "Guest";
            DfNetDataCenter.User.Password  = "";
            DfNetDataCenter.GuestLogin();
        }

        // OnClick_SignUp
        public void OnClick_SignUp()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "SignUp");

        }

        // OnClick_FindIdAndPassword
        public void OnClick_FindIdAndPassword()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Find ID and Password");
        }

        // OnClick_LobbyClose
        public void OnClick_LobbyClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "LobbyClose");
            // Closing the lobby returns to grade select rather than to login.
            Setting.ActivePopup(ePopupType.GradeSelect);
        }

        // OnClick_LobbyButton
        public void OnClick_LobbyButton(int index)
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "LobbyButton");

            // Index 1 fills and opens main stage select. Indexes 2 and 3 open my-info or rank on
            // top of what is showing. Any other index does nothing.
            switch (index)
            {
                case 1:
                    for (int i = 0; i < (int)eMainStage.Max; i++)
                    {
                        bool isLock = false;
                        int  totalStarCount = 0;
                        for (int j = 0; j < (int)eSubStage.Max; j++)
                        {
                            DfNetData_StageInfo stageInfo = DfNetDataCenter.StageInfos[(int)DfNetDataCenter.Grade, i, j];

                            totalStarCount += stageInfo.StarCount;
                            // A main stage is shown locked if any one of its sub stages is locked.
                            isLock |= stageInfo.IsLock;
                        }
                        // Stars shown are the total divided by 5 (integer) once the total reaches
                        // 5, otherwise 1 if there is any star and 0 if none: 12 stars give 2, 3
                        // stars give 1, 0 gives 0.
                        MainStage.StageInfos[i].InitInfo(isLock, totalStarCount >= 5 ? totalStarCount / 5 : (totalStarCount == 0 ? 0 : 1));
                    }
                    Setting.ActivePopup(ePopupType.MainStageSelect);
                    break;
                case 2:
                    Setting.Popups[(int)ePopupType.MyInfo].SetActive(true);
                    break;
                case 3:
                    Setting.Popups[(int)ePopupType.RankInfo].SetActive(true);
                    break;
            }
        }

        // OnClick_CloseComingSoon
        public void OnClick_CloseComingSoon()
        {
            // Hides the my-info popup, like OnClick_MyInfoClose but without raising the click
            // event.
            Setting.Popups[(int)ePopupType.MyInfo].SetActive(false);
        }


        // OnClick_GradeSelectClose
        public void OnClick_GradeSelectClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "GradeSelectClose");
            // None hides every popup and shows none.
            Setting.ActivePopup(ePopupType.None);
        }

        // OnClick_GradeSelect
        public void OnClick_GradeSelect(int grade)
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "GradeSelect [" + grade + "]");
            // Ignored while main stage select is open.
            if (Setting.Popups[(int)ePopupType.MainStageSelect].activeSelf == true)
                return;
            if (grade < 0 || (int)eGrade.Max < grade)
                return;

            // Buttons pass a 1-based grade; the stored value is one less, so button 1 gives grade
            // value 0.
            DfNetDataCenter.Grade = (eGrade)(grade - 1);
            // When a main stage is already chosen (from the URL or an earlier pick), grade select
            // skips straight to the sub stage list; otherwise it shows the lobby.
            if (eMainStage.None < DfNetDataCenter.MainStage && DfNetDataCenter.MainStage < eMainStage.Max)
            {
                for (int i = 0; i < (int)eSubStage.Max; i++)
                {
                    // Each sub stage slot is filled from the table entry for the chosen grade,
                    // main stage and slot number.
                    SubStage.StageInfos[i].InitInfo(DfNetDataCenter.StageInfos[(int)DfNetDataCenter.Grade, (int)DfNetDataCenter.MainStage, i]);
                }
                Setting.ActivePopup(ePopupType.SubStageSelect);
            }
            else
            {
                Setting.ActivePopup(ePopupType.Lobby);
            }
        }

        // OnClick_MainStage
        public void OnClick_MainStage(int idx)
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "MainStage [" + idx + "]");
            // Ignored while sub stage select is open.
            if (Setting.Popups[(int)ePopupType.SubStageSelect].activeSelf == true)
                return;
            if (idx < 0 || (int)eMainStage.Max < idx)
                return;

            // 1-based button index stored 0-based, as with grades.
            DfNetDataCenter.MainStage = (eMainStage)(idx - 1);
            for (int i = 0; i < (int)eSubStage.Max; i++)
            {
                SubStage.StageInfos[i].InitInfo(DfNetDataCenter.StageInfos[(int)DfNetDataCenter.Grade, (int)DfNetDataCenter.MainStage, i]);
            }
            Setting.ActivePopup(ePopupType.SubStageSelect);
        }


        // OnClick_MainStageSelectClose
        public void OnClick_MainStageSelectClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "BackGradeSelect");
            // Clearing the main stage means the next grade pick goes to the lobby instead of
            // straight to sub stages.
            DfNetDataCenter.MainStage = eMainStage.None;
            Setting.ActivePopup(ePopupType.Lobby);
        }

        // OnClick_SubStage
        public void OnClick_SubStage(int stage)
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "SubStage [" + stage + "]");
            if (stage < 0 || (int)eSubStage.Max < stage)
                return;

            // Grade, main stage and sub stage are now all set for the main game scene to read.
            DfNetDataCenter.SubStage = (eSubStage)(stage - 1);

            Debug.Log("Grade: " + (int)DfNetDataCenter.Grade + ", " + "MainStage: " + (int)DfNetDataCenter.MainStage + ", " + "SubStage: " + (int)DfNetDataCenter.SubStage);
            //로비 레벨 선택 했을 때 매인게임 씬으로 넘어가도록 설정
            DfRoot.Instance.FadeOut(() =>
            {
                // The scene change is started from the fade-out callback, and its task is passed
                // to WrapErrors.
                AwaitExtensions.WrapErrors(JSceneManager.Instance.ChangeScene<DfScene_MainGame>());
            });
        }

        // OnClick_SubStageSelectClose
        public void OnClick_SubStageSelectClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "BackStageSelect");
            // Going back from sub stages reopens main stage select.
            Setting.ActivePopup(ePopupType.MainStageSelect);
        }

        // OnClick_MyInfoClose
        public void OnClick_MyInfoClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "MyInfoClose");
            Setting.Popups[(int)ePopupType.MyInfo].SetActive(false);
        }

        // OnClick_RankInfoClose
        public void OnClick_RankInfoClose()
        {
            JEventHandler.ExecuteEvent<string>("OnClickButton", "RankInfoClose");
            Setting.Popups[(int)ePopupType.RankInfo].SetActive(false);
        }

        // enum ePopupType
        public enum ePopupType
        {
            /// <summary>
            /// None is -1 so ActivePopup can be asked to hide everything without indexing the
            /// array. Max equals the number of popups and sizes that array.
            /// </summary>
            None = -1,
            Login,
            Lobby,
            GradeSelect,
            MainStageSelect,
            SubStageSelect,
            MyInfo,
            RankInfo,

            Max,
        }

        //-- NSetting
        [System.Serializable]
        public class NSetting
        {
            /// <summary>
            /// One slot per popup type, in enum order. Every slot must be filled in the inspector,
            /// because ActivePopup and Init call SetActive on each one.
            /// </summary>
            public GameObject[] Popups = new GameObject[(int)ePopupType.Max];
            public GameObject PostLobby;

            // ActivePopup
            public void ActivePopup(ePopupType popupType)
            {
                // 전부 비활성화
                for (int i = 0; i < (int)ePopupType.Max; i++)
                {
                    Popups[i].SetActive(false);
                }
                // 지정 팝업 활성화
                if (popupType != ePopupType.None)
                    Popups[(int)popupType].SetActive(true);
            }
            // Init
            public void Init(bool start)
            {
                // Every popup is hidden; PostLobby comes back only when start is true.
                PostLobby.SetActive(false);
                for (int i = 0; i < (int)ePopupType.Max; i++)
                {
                    Popups[i].SetActive(false);
                }

                if (start == true)
                {
                    // 기본 활성화
                    PostLobby.SetActive(true);
                }
            }
        }

        //-- NLoginInfo
        [System.Serializable]
        public class NLoginInfo
        {
            public InputField                    Id;
            public InputField                    Password;
            public InputField.ContentType        PasswordContentType;
            public bool                          IsGuest;

            // Reset
            public void             Reset()
            {
                // Clears the guest flag and both fields and puts the password field back to masked
                // input.
                IsGuest = false;
                Id.text = "";
                Password.text = "";
                PasswordContentType = InputField.ContentType.Password;
                Password.contentType = PasswordContentType;
            }
        }

        //-- NMainStage
        [System.Serializable]
        public class NMainStage
        {
            /// <summary>
            /// One summary per main stage, filled by OnClick_LobbyButton(1).
            /// </summary>
            public DfMainStageInfo[]            StageInfos = new DfMainStageInfo[(int)eMainStage.Max];
        }

        //-- NSubStage
        [System.Serializable]
        public class NSubStage
        {
            public Text                         StageTitle;
            /// <summary>
            /// One slot per sub stage, filled by OnClick_GradeSelect and OnClick_MainStage.
            /// </summary>
            public DfSubStageInfo[]             StageInfos = new DfSubStageInfo[(int)eSubStage.Max];
        }

        //-- 필드
        public NSetting                         Setting = new NSetting();
        public NLoginInfo                       LoginInfo = new NLoginInfo();
        public NMainStage                       MainStage = new NMainStage();
        public NSubStage                        SubStage = new NSubStage();
    }
}
