/*
 * Runs the lobby scene end to end through the Play helpers. Each test rebuilds the game with
 * Play.Start, drives it through named click handlers and simulated waits, and then checks the
 * shared statics on DfNetDataCenter and NetworkManager and the visibility of the lobby popups.
 * Popups are read through Play.Shown using the P alias for ePopupType. Star rows are read from the
 * Host.Show text dump, where each earned star is '*' and each missing one '-'. The tests change
 * static state, so they rely on Play.Start resetting it and on parallel test runs being disabled
 * in Play.cs.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Zensator;
using Zensator.GalriRio;
using P = Zensator.GalriRio.DfScene_Lobby.ePopupType;

namespace Tests
{
    public class LobbyTests
    {
        [Fact]
        public void Start_LoadsQuizTableFillsStagesAndOpensLobbyWithMusic()
        {
            Play.Start();

            // The quiz table is keyed by grade and must hold grades 3 to 6 only; the keys are
            // sorted first because dictionary order is not guaranteed.
            Assert.Equal(new[] { 3, 4, 5, 6 }, DfDataInfoManager.QuizDatas.Keys.OrderBy(k => k));
            Assert.Contains(Play.Log, l => l.Contains("[Grade 3]: TotalQuizCount: 18 |"));
            var quiz = DfDataInfoManager.QuizDatas[3].First(q => q.QuizType == eQuizType.PICK);
            // AnswerIndex is one-based, so the -1 maps it onto the four params: an AnswerIndex of
            // 2 must pick CustomParam2.
            Assert.Equal(quiz.Answer, new[] { quiz.CustomParam1, quiz.CustomParam2, quiz.CustomParam3, quiz.CustomParam4 }[quiz.AnswerIndex - 1]);
            // StageInfos is indexed [grade - 1, main stage - 1, sub-stage - 1], as the other tests
            // bear out: grade 3, main 1, sub 1 is [2, 0, 0].
            Assert.Equal(13, DfNetDataCenter.StageInfos[2, 5, 4].LevelInfo.Width);
            Assert.Same(Play.Lobby, JScene.Current);
            Assert.True(Play.Lobby.Setting.PostLobby.activeInHierarchy);
            Assert.Contains("[sound] 18. Lobby (loop)", Play.Log);
        }

        [Fact]
        public void SignInPopup_CopiesLoginSetsGuestAndClears()
        {
            Play.Start();
            // Host.Type, like Host.Click, returns null when it succeeds, so a non-null value
            // carries the failure into the assertion.
            Assert.Null(Host.Type("Id", "pupil7"));
            Assert.Null(Host.Type("Password", "secret"));
            Play.Click("DfScene_Lobby.OnClick_Login");
            // The User fields are checked only after half a second of simulated time has passed
            // since the login click.
            Host.Wait(0.5f);
            Assert.Equal("pupil7", DfNetDataCenter.User.UserID);
            Assert.Equal("secret", DfNetDataCenter.User.Password);
            Assert.Equal("00초등학교", DfNetDataCenter.User.SchoolName);
            // Any grade from 2 to 4 is accepted; the only other requirement is that the eGrade
            // cast of it matches DfNetDataCenter.Grade.
            Assert.InRange(DfNetDataCenter.User.Grade, 2, 4);
            Assert.Equal((eGrade)DfNetDataCenter.User.Grade, DfNetDataCenter.Grade);

            Play.Click("DfScene_Lobby.OnClick_LoginClose");
            // Closing the login popup must empty the Id field and leave the Password field masked.
            Assert.Equal("", Play.Lobby.LoginInfo.Id.text);
            Assert.Equal(UnityEngine.UI.InputField.ContentType.Password, Play.Lobby.LoginInfo.Password.contentType);

            // A star is planted first, so that the guest login can be seen resetting the stage
            // progress to 0.
            DfNetDataCenter.StageInfos[2, 0, 0].StarCount = 3;
            Play.Click("DfScene_Lobby.OnClick_GuestLogin");
            Assert.True(Play.Lobby.LoginInfo.IsGuest);
            Assert.Equal("Guest", DfNetDataCenter.User.UserID);
            Assert.Equal(0, DfNetDataCenter.StageInfos[2, 0, 0].StarCount);

            // The log is emptied here so that only the click sounds of the next two buttons are
            // counted.
            Play.Log.Clear();
            Play.Click("DfScene_Lobby.OnClick_SignUp");
            Play.Click("DfScene_Lobby.OnClick_FindIdAndPassword");
            Assert.Equal(2, Play.Log.Count(l => l == "[sound] ButtonClick3"));
        }

        [Fact]
        public void GameStart_SignsInAsGuestAndGradeOpensLobbyMenu()
        {
            Play.Start();
            Play.Click("DfScene_Lobby.OnClick_GameStart");
            Assert.True(NetworkManager.isLogin);
            Assert.True(Play.Shown(P.GradeSelect));

            Play.Click("DfScene_Lobby.OnClick_GradeSelect", 4);
            Assert.Equal(eGrade.Es4, DfNetDataCenter.Grade);
            Assert.True(Play.Shown(P.Lobby));
            Assert.False(Play.Shown(P.GradeSelect));
        }

        [Fact]
        public void GameStart_StageInUrlGoesStraightToSubStages()
        {
            // The stage=2 query skips main stage selection. [3, 1, 0] is grade 4, main stage 2,
            // sub-stage 1, so its 2 stars must show as "**-".
            Play.Start("http://school.test/game?stage=2");
            DfNetDataCenter.StageInfos[3, 1, 0].StarCount = 2;
            Play.Click("DfScene_Lobby.OnClick_GameStart");
            Play.Click("DfScene_Lobby.OnClick_GradeSelect", 4);

            Assert.Equal(eMainStage.Stage2, DfNetDataCenter.MainStage);
            Assert.True(Play.Shown(P.SubStageSelect));
            Assert.Contains("SubStage1 **-", Host.Show());
        }

        [Fact]
        public void LobbyMenu_StageStarsPopupsBackAndFinish()
        {
            Play.Start();
            Play.Click("DfScene_Lobby.OnClick_GameStart");
            Play.Click("DfScene_Lobby.OnClick_GradeSelect", 3);
            // All five sub-stages of grade 3, main stage 1 get 2 stars, so their average of 2
            // shows as "**-".
            for (int j = 0; j < 5; j++)
                DfNetDataCenter.StageInfos[2, 0, j].StarCount = 2;
            // Locking sub-stage 4 of main stage 2 is expected to show the whole second main stage
            // as locked with no stars.
            DfNetDataCenter.StageInfos[2, 1, 3].IsLock = true;

            Play.Click("DfScene_Lobby.OnClick_LobbyButton", 1);
            Assert.True(Play.Shown(P.MainStageSelect));
            var show = Host.Show();
            Assert.Contains("MainStage1 **-", show);
            Assert.Contains("MainStage2 --- locked", show);

            Play.Click("DfScene_Lobby.OnClick_MainStageSelectClose");
            Assert.True(Play.Shown(P.Lobby));
            Play.Click("DfScene_Lobby.OnClick_LobbyButton", 2);
            Play.Click("DfScene_Lobby.OnClick_LobbyButton", 3);
            // MyInfo and RankInfo open over the lobby menu rather than replacing it, so all three
            // are shown at once.
            Assert.True(Play.Shown(P.MyInfo) && Play.Shown(P.RankInfo) && Play.Shown(P.Lobby));
            Play.Click("DfScene_Lobby.OnClick_MyInfoClose");
            // The rank popup is closed through a DfRoot handler, not a lobby one.
            Play.Click("DfRoot.OnClick_RankInfoClose");
            Assert.False(Play.Shown(P.MyInfo) || Play.Shown(P.RankInfo));

            // Closing the lobby menu steps back to grade selection, and Finish from there asks the
            // application to quit.
            Play.Click("DfScene_Lobby.OnClick_LobbyClose");
            Assert.True(Play.Shown(P.GradeSelect));
            Play.Click("DfScene_Lobby.OnClick_GameFinish");
            Assert.True(Application.quitRequested);
        }

        /// <summary>
        /// Worked cases: 3+3+3+3+0 = 12, and 12/5 = 2.4 shows 2; 1/5 = 0.2 still shows 1 because
        /// any star gives at least one; all zeros shows none.
        /// </summary>
        [Theory]
        [InlineData(new[] { 3, 3, 3, 3, 0 }, 2)]
        [InlineData(new[] { 1, 0, 0, 0, 0 }, 1)]
        [InlineData(new[] { 0, 0, 0, 0, 0 }, 0)]
        public void MainStageStars_AverageOfFiveAtLeastOneForAny(int[] subStars, int shown)
        {
            Play.Start();
            Play.Click("DfScene_Lobby.OnClick_GameStart");
            Play.Click("DfScene_Lobby.OnClick_GradeSelect", 3);
            for (int j = 0; j < 5; j++)
                DfNetDataCenter.StageInfos[2, 0, j].StarCount = subStars[j];
            Play.Click("DfScene_Lobby.OnClick_LobbyButton", 1);

            // With shown = 2, this builds "MainStage1 **-".
            Assert.Contains("MainStage1 " + new string('*', shown) + new string('-', 3 - shown), Host.Show());
        }

        [Fact]
        public void StageChoice_BackButtonsAndSubStageFadesIntoGame()
        {
            Play.Start();
            Play.Click("DfScene_Lobby.OnClick_GameStart");
            Play.Click("DfScene_Lobby.OnClick_GradeSelect", 3);
            Play.Click("DfScene_Lobby.OnClick_LobbyButton", 1);
            DfNetDataCenter.StageInfos[2, 1, 0].StarCount = 2;
            // Main stage button 2 becomes eMainStage.Stage2, whose row in StageInfos is index 1.
            Play.Click("DfScene_Lobby.OnClick_MainStage", 2);
            Assert.Equal(eMainStage.Stage2, DfNetDataCenter.MainStage);
            Assert.True(Play.Shown(P.SubStageSelect));
            Assert.Contains("SubStage1 **-", Host.Show());
            Play.Click("DfScene_Lobby.OnClick_SubStageSelectClose");
            Assert.True(Play.Shown(P.MainStageSelect));
            Play.Click("DfScene_Lobby.OnClick_MainStage", 2);

            // The scene switch is not immediate: the lobby stays current until a one-second fade
            // has run, and then the lobby object is deactivated.
            Play.Click("DfScene_Lobby.OnClick_SubStage", 3);
            Assert.Equal(eSubStage.Stage3, DfNetDataCenter.SubStage);
            Assert.Same(Play.Lobby, JScene.Current);
            Host.Wait(1.0f);
            Assert.Same(Play.Game, JScene.Current);
            Assert.False(Play.Lobby.gameObject.activeSelf);
        }
    }
}
