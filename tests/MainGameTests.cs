/*
 * Covers the main game: board generation, tapping groups, gravity and refill, bombs, hints, the
 * score display, the clock, quizzes, character power-ups, popups and the return to the lobby. Each
 * test enters a game with Play.StartGame, which gives a seeded and therefore repeatable board. It
 * reads that board as a char grid where an uppercase letter is a fruit initial, '#' is a stone and
 * '.' is a cleared cell. Time is advanced with Host.Wait, or one frame at a time with
 * Engine.Frame. The static TimeScale and TimerTimeScale show whether play or only the clock is
 * frozen.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Zensator;
using Zensator.GalriRio;

namespace Tests
{
    public class MainGameTests
    {
        /// <summary>
        /// Returns one board row left to right as a string; for example, a fully cleared row of
        /// width 6 reads "......".
        /// </summary>
        static string Row(int row)
        {
            var board = Play.Board();
            return new string(Enumerable.Range(0, board.GetLength(1)).Select(c => board[row, c]).ToArray());
        }

        [Fact]
        public void GameStart_ClampsGradeBuildsBoardQuizPoolAndOkStartsClock()
        {
            // Grade 1 is asked for, but the game is expected to raise it to Es3.
            Play.StartGame(grade: 1, main: 1, ok: false);

            Assert.Equal(eGrade.Es3, DfNetDataCenter.Grade);
            Assert.Contains("[sound] 18. InGame (loop)", Play.Log);
            var board = Play.Board().Cast<char>().ToList();
            // Grade 3, main stage 1 gives a 6×6 board of 36 cells with exactly 3 stones and at
            // most 3 fruit colours.
            Assert.Equal(36, board.Count);
            Assert.Equal(3, board.Count(c => c == '#'));
            Assert.True(board.Where(char.IsUpper).Distinct().Count() <= 3);
            Assert.True(Play.Game.Level.IsValidBlocks());
            Assert.Contains("<color=blue>2개</color>", Play.Text("StartText"));
            // Until OK is pressed, TimeScale stays 0, so a full second passes and the clock still
            // reads 3 : 00.
            Assert.Equal(0.0f, DfScene_MainGame.TimeScale);
            Host.Wait(1.0f);
            Assert.Equal("3 : 00", Play.Text("Timer"));

            Play.Click("DfScene_MainGame.OnClick_OK");
            Assert.False(Play.Game.Setting.Popup_Start.activeSelf);
            // After OK, 0.9 s leaves 179.1 s, which shows as 2 : 59, so part-seconds are dropped.
            Host.Wait(0.9f);
            Assert.Equal("2 : 59", Play.Text("Timer"));

            // The question must come from the grade 3 quizzes tagged for stage 1.
            Play.Game.Quiz.MakeQuiz();
            var pool = DfDataInfoManager.QuizDatas[3].Where(q => q.Stage == 1).Select(q => q.Question);
            Assert.Contains(Play.Game.Quiz.Setting.QuestionText.text, pool);
        }

        [Fact]
        public void Tapping_ClearsScoresCombosRefillsAndResets()
        {
            Play.StartGame();
            var info = Play.Game.StageInfo;
            // A group of size n scores n × 100, raises the combo to 1 and empties the tapped cell
            // at once; 0.6 s later every cell has been refilled.
            var (col, row, size) = Play.FindGroup(2);
            Host.Tap(col, row);
            Assert.Equal(size * 100, info.Score);
            Assert.Equal(1, info.Combo);
            Assert.Equal('.', Play.Board()[row, col]);
            Host.Wait(0.6f);
            Assert.DoesNotContain('.', Play.Board().Cast<char>());

            var next = Play.FindGroup(2);
            Host.Tap(next.col, next.row);
            Assert.Equal(2, info.Combo);
            // The combo label is read from the spawned "Combo(Clone)" text.
            Assert.Equal("2 콤보", Play.Text("Combo(Clone)"));
            Host.Wait(1.1f);

            int score = info.Score;
            // A lone block is below any clear size: tapping it resets the combo to 0, adds no
            // score and fires the block's "Wrong" animator trigger.
            var lone = Play.FindGroup(1, lone: true);
            Host.Tap(lone.col, lone.row);
            Assert.Equal(0, info.Combo);
            Assert.Equal(score, info.Score);
            Assert.Equal("Wrong", Play.BlockAt(lone.col, lone.row).Setting.Animator.lastTrigger);

            var stones = Play.Board();
            // The flat index i maps to row i / 6 and column i % 6 on the 6-wide board; tapping a
            // stone must leave the board unchanged.
            var stone = Enumerable.Range(0, 36).First(i => stones[i / 6, i % 6] == '#');
            Host.Tap(stone % 6, stone / 6);
            Assert.Equal(stones, Play.Board());

            // The default regeneration shows its popup and freezes play; after 2.1 s the popup is
            // gone, TimeScale is back to 1 and the new board is valid.
            Play.Game.Level.RegenerateBlocks();
            Assert.Contains("Popup_RegenerateBlock", Host.Show());
            Assert.Equal(0.0f, DfScene_MainGame.TimeScale);
            Host.Wait(2.1f);
            Assert.False(Play.Game.Setting.Popup_RegenerateBlock.activeSelf);
            Assert.Equal(1.0f, DfScene_MainGame.TimeScale);
            Assert.True(Play.Game.Level.IsValidBlocks());

            // A minimum of 37 is larger than the 36 cells, so no board can be valid, and the
            // immediate regeneration must log that failure.
            DfNetDataCenter.GetCurrentLevelInfo().MinDestroyCount = 37;
            Play.Game.Level.RegenerateBlocks(0.0f);
            Assert.Contains(Play.Log, l => l.Contains("regenerateBlocks - is not valid blocks!!"));
        }

        [Fact]
        public void GroupSearch_StopsAtTheEdgeAndNeedsTheMinimum()
        {
            Play.StartGame(main: 3);
            // In the 8×8 pattern "BRGY"[(c + 2r) % 4], neighbours across differ by one step and
            // neighbours down by two, so no two touching cells match. The P at (7, 1) has flat
            // index 15 and the PP pair starts at 16, so a search that wrapped across rows would
            // wrongly join them into 3.
            string[] rows = Enumerable.Range(0, 8).Select(r => new string(Enumerable.Range(0, 8).Select(c => "BRGY"[(c + 2 * r) % 4]).ToArray())).ToArray();
            rows[1] = rows[1].Substring(0, 7) + "P";
            rows[2] = "PP" + rows[2].Substring(2);
            for (int r = 5; r < 8; r++)
                rows[r] = rows[r].Substring(0, 4) + "O" + rows[r].Substring(5);
            Play.Paint(rows);

            // The pair of 2 scores nothing on this stage, but the column of three O cells on the
            // bottom edge clears for 3 × 100 = 300.
            Host.Tap(0, 2);
            Assert.Equal(0, Play.Game.StageInfo.Score);
            Host.Tap(4, 7);
            Assert.Equal(300, Play.Game.StageInfo.Score);
            Assert.Equal("...", string.Concat(Row(5)[4], Row(6)[4], Row(7)[4]));
        }

        [Fact]
        public void Gravity_ColumnFallsAndRefillsFromTheTop()
        {
            Play.StartGame();
            // The same no-match pattern is used on 6×6, with only a two-cell P pair at the bottom
            // of column 0.
            string[] rows = Enumerable.Range(0, 6).Select(r => new string(Enumerable.Range(0, 6).Select(c => "BRGY"[(c + 2 * r) % 4]).ToArray())).ToArray();
            rows[4] = "P" + rows[4].Substring(1);
            rows[5] = "P" + rows[5].Substring(1);
            Play.Paint(rows);

            // Once the pair clears, column 0's rows 0 to 3 must drop two places, the top two cells
            // must be refilled, and the rest of row 5 must be untouched.
            Host.Tap(0, 5);
            Host.Wait(0.6f);
            var board = Play.Board();
            for (int r = 0; r < 4; r++)
                Assert.Equal(rows[r][0], board[r + 2, 0]);
            Assert.NotEqual('.', board[0, 0]);
            Assert.NotEqual('.', board[1, 0]);
            Assert.Equal(rows[5].Substring(1), Row(5).Substring(1));
        }

        [Fact]
        public void ScoreRate_TruncatesTheGain()
        {
            Play.StartGame();
            // The gain is truncated, not rounded: a pair gives 200 × 0.333 = 66.6, which is kept
            // as 66.
            Play.Game.StageInfo.ScoreRate = 0.333f;
            var (col, row, size) = Play.FindGroup(2);
            Host.Tap(col, row);
            Assert.Equal((int)(size * 100 * 0.333f), Play.Game.StageInfo.Score);
        }

        [Theory]
        [InlineData(eBombType.Shape)]
        [InlineData(eBombType.Horizontal)]
        [InlineData(eBombType.Vertical)]
        public void BombBlock_ClearsItsColourRowOrColumn(eBombType type)
        {
            Play.StartGame();
            var bomb = Play.BlockAt(2, 3);
            // The bomb is placed at column 2, row 3. Its colour letter is the first letter of its
            // fruit type name, which is how the board text shows it.
            Play.Game.Level.ChangeBlockTypeToBomb(bomb, type);
            var before = Play.Board();
            char colour = bomb.FruitType.ToString()[0];

            Host.Tap(2, 3);
            var after = Play.Board();
            for (int r = 0; r < 6; r++)
            {
                for (int c = 0; c < 6; c++)
                {
                    // The bomb cell always clears. Otherwise Shape clears every cell of its
                    // colour, Horizontal clears row 3 and Vertical clears column 2, and every
                    // other cell must keep its earlier value.
                    bool cleared = (r == 3 && c == 2) || type switch
                    {
                        eBombType.Shape => before[r, c] == colour,
                        eBombType.Horizontal => r == 3,
                        _ => c == 2,
                    };
                    Assert.Equal(cleared ? '.' : before[r, c], after[r, c]);
                }
            }
        }

        [Fact]
        public void Hint_ShowsAfterTenIdleSecondsAndTapClearsIt()
        {
            Play.StartGame();
            // The hint appears only after ten idle seconds: there is none at 9.5 s and at least
            // two marked cells by 10.2 s. Any tap clears it, even a miss.
            Host.Wait(9.5f);
            Assert.DoesNotContain("!", Host.Board());
            Host.Wait(0.7f);
            Assert.True(Host.Board().Count(c => c == '!') >= 2);

            var lone = Play.FindGroup(1, lone: true);
            Host.Tap(lone.col, lone.row);
            Assert.DoesNotContain("!", Host.Board());
        }

        [Fact]
        public void ScoreDisplay_EasesCountFillsGaugeAndLightsStars()
        {
            Play.StartGame();
            var info = Play.Game.StageInfo;
            // The shown score eases toward the target over time: 0.2 s in it lies strictly between
            // 0 and 21000, and it arrives within about 2.2 s.
            info.Score = 21000;
            JEventHandler.ExecuteEvent("OnUpdateScore");
            Host.Wait(0.2f);
            Assert.InRange(int.Parse(Play.Text("Score")), 1, 20999);
            Host.Wait(2.0f);
            Assert.Equal("21000", Play.Text("Score"));
            // Both gauge readings equal the score divided by 50000: 21000 gives 0.42 and 36000
            // gives 0.72.
            Assert.Contains("gauge: 0.42  stars: 2/3", Host.Show());

            // PrevScore is set so that the second ease starts from 21000; reaching 3/3 stars must
            // also set starCnt and spawn a "StarGoal" effect.
            info.PrevScore = info.Score;
            info.Score = 36000;
            JEventHandler.ExecuteEvent("OnUpdateScore");
            Host.Wait(2.0f);
            Assert.Contains("gauge: 0.72  stars: 3/3", Host.Show());
            Assert.Equal(3, DfScoreGroup.starCnt);
            Assert.Contains(Engine.FindAll<DfEffectBase>(), e => e.name == "StarGoal");
        }

        [Theory]
        [InlineData(125.9f, "2 : 05")]
        [InlineData(70.5f, "1 : 10")]
        [InlineData(9.5f, "0 : 09")]
        public void Clock_ShowsMinutesAndPaddedSeconds(float seconds, string shown)
        {
            Play.StartGame();
            // Worked cases: 125.9 s is 2 min 5.9 s and shows "2 : 05"; 9.5 s shows "0 : 09";
            // seconds are truncated and padded to two digits.
            Play.Game.StageInfo.Time = seconds;
            Engine.Frame(Host.FrameTime);
            Assert.Equal(shown, Play.Text("Timer"));
        }

        [Fact]
        public void Clock_AtZeroShowsResultReportsClearAndExitReturns()
        {
            Play.StartGame();
            // Clearing the guest flag is what lets the clear be reported; after the full 180 s the
            // result shows the one group's score and no right answers.
            NetworkManager.isGuestLogin = false;
            int size = Play.TapGroup();
            Host.Wait(180.0f);

            Assert.True(Play.Game.Setting.Popup_Result.gameObject.activeSelf);
            Assert.Equal((size * 100).ToString(), Play.Text("ResultScore"));
            Assert.Equal("0", Play.Text("ResultRight"));
            // The single report is {grade, main stage, sub-stage}, here grade 3, stage 1,
            // sub-stage 1.
            Assert.Equal(new[] { 3, 1, 1 }, NetworkManager.StageClears.Single());

            // With one star stored, returning to the lobby must light the first star of sub-stage
            // 1 right away; the fade then ends within 2.5 s.
            DfNetDataCenter.StageInfos[2, 0, 0].StarCount = 1;
            Play.Click("DfPopup_Result.OnClick_Exit");
            Assert.Equal(DfRoot.Instance.ResourceSetting.StarOnSprite, Play.Lobby.SubStage.StageInfos[0].StarImages[0].sprite);
            Host.Wait(2.5f);
            Assert.Same(Play.Lobby, JScene.Current);
            Assert.False(DfRoot.Instance.Setting.FadeInOut.gameObject.activeSelf);
        }

        [Fact]
        public void Quiz_ComesAtTheFifthComboAndARightAnswerSendsACharacter()
        {
            Play.StartGame();
            // Four clears leave the quiz inactive and the fifth starts it; the board slides in 0.6
            // s later.
            for (int i = 0; i < 4; i++)
                Play.TapGroup();
            Assert.False(Play.Game.Quiz.Active);
            Play.TapGroup();
            Assert.True(Play.Game.Quiz.Active);
            Host.Wait(0.6f);
            Assert.Contains("quiz board: in", Host.Show());

            // One right answer raises CorrectAnswer to 1, and a character's talk frame is showing
            // 1.9 s later.
            Play.Click("DfQuiz.OnClick_Answer", Play.Solve());
            Assert.Equal(1, Play.Game.StageInfo.CorrectAnswer);
            Host.Wait(1.9f);
            Assert.True(DfTalkManager.Instance.Setting.TextFrameImage.gameObject.activeSelf);
        }

        [Fact]
        public void Quiz_AnswersFoundAfterShuffleAndWrongOneCounts()
        {
            // Grade 6, main stage 4 gives four rounds answered right, with 4.5 s between rounds so
            // each one can finish.
            Play.StartGame(grade: 6, main: 4);
            for (int i = 1; i <= 4; i++)
            {
                Play.Game.Quiz.MakeQuiz();
                Host.Wait(1.1f);
                Play.Click("DfQuiz.OnClick_Answer", Play.Solve());
                Assert.Equal(i, Play.Game.StageInfo.CorrectAnswer);
                Host.Wait(4.5f);
            }
            Play.Game.Quiz.MakeQuiz();
            Host.Wait(1.1f);
            // n % 2 + 1 always differs from n (1 becomes 2, 2 becomes 1, 3 becomes 2), so this
            // picks a wrong option and must count only as Wrong.
            Play.Click("DfQuiz.OnClick_Answer", Play.Solve() % 2 + 1);
            Assert.Equal(1, Play.Game.StageInfo.Wrong);
            Assert.Equal(4, Play.Game.StageInfo.CorrectAnswer);
        }

        [Fact]
        public void Characters_TalkWhileTimeStopsThenPowerUpsApply()
        {
            Play.StartGame();
            // Character1 stops play while it talks, with text starting "Double"; once the talk
            // ends, time runs again and ScoreRate is 2.
            DfTalkManager.Instance.AddCharacter(eCharacter.Character1);
            Host.Wait(0.5f);
            Assert.Equal(0.0f, DfScene_MainGame.TimeScale);
            Assert.StartsWith("Double", Play.Text("Talk"));
            Host.Wait(2.0f);
            Assert.Equal(1.0f, DfScene_MainGame.TimeScale);
            Assert.Equal(2.0f, Play.Game.StageInfo.ScoreRate);

            // Character2 freezes only the clock, for about five seconds, while play goes on.
            DfTalkManager.Instance.AddCharacter(eCharacter.Character2);
            Host.Wait(2.5f);
            Assert.Equal(0.0f, DfScene_MainGame.TimerTimeScale);
            Host.Wait(5.1f);
            Assert.Equal(1.0f, DfScene_MainGame.TimerTimeScale);

            // Character3 leaves one active bomb, and tapping it must empty that bomb's whole row.
            DfTalkManager.Instance.AddCharacter(eCharacter.Character3);
            Host.Wait(2.5f);
            var bomb = Engine.FindAll<DfBlock>().Single(b => b.IsBombBlock && b.gameObject.activeInHierarchy);
            int width = DfNetDataCenter.GetCurrentLevelInfo().Width;
            Host.Tap(bomb.Index % width, bomb.Index / width);
            Assert.Equal("......", Row(bomb.Index / width));

            // A second Character1 that arrives while the first is still active must again stop
            // time and show its talk frame.
            DfTalkManager.Instance.AddCharacter(eCharacter.Character1);
            Host.Wait(1.8f);
            DfTalkManager.Instance.AddCharacter(eCharacter.Character1);
            Host.Wait(0.4f);
            Assert.Equal(0.0f, DfScene_MainGame.TimeScale);
            Assert.True(DfTalkManager.Instance.Setting.TextFrameImage.color.a > 0.5f);
        }

        [Fact]
        public void PowerUps_SameTypeStacksToItsMaximumAndExpiryReverts()
        {
            // Four Character1 power-ups are expected to stack only up to 6.0. The rate then holds
            // for another 9 s and is back to 1.0 about 1.2 s later.
            Play.StartGame();
            for (int i = 0; i < 4; i++)
            {
                DfTalkManager.Instance.AddCharacter(eCharacter.Character1);
                Host.Wait(2.5f);
            }
            Assert.Equal(6.0f, Play.Game.StageInfo.ScoreRate);
            Host.Wait(9.0f);
            Assert.Equal(6.0f, Play.Game.StageInfo.ScoreRate);
            Host.Wait(1.2f);
            Assert.Equal(1.0f, Play.Game.StageInfo.ScoreRate);

            DfTalkManager.Instance.AddCharacter(eCharacter.Character2);
            Host.Wait(2.5f);
            // Frames are stepped until the clock resumes. The Character2 effect is then fired
            // directly through the event, without a talk, and must freeze the clock again for
            // about five seconds.
            while (DfScene_MainGame.TimerTimeScale == 0.0f)
                Engine.Frame(Host.FrameTime);
            var late = Object.Instantiate(DfTalkManager.Instance.Setting.CharacterPrefabs[1]).GetComponent<DfCharacterData>().Abnormal;
            JEventHandler.ExecuteEvent("OnActiveAbnormal", late);
            Assert.Equal(0.0f, DfScene_MainGame.TimerTimeScale);
            Host.Wait(5.2f);
            Assert.Equal(1.0f, DfScene_MainGame.TimerTimeScale);
        }

        [Fact]
        public void Popups_PauseHelpComingSoonAndContinue()
        {
            // With the start popup still open, Help does nothing; once OK is pressed, Help opens
            // and pauses play.
            Play.StartGame(ok: false);
            Play.Click("DfScene_MainGame.OnClick_Help");
            Assert.False(Play.Game.Setting.Popup_Help.activeSelf);
            Play.Click("DfScene_MainGame.OnClick_OK");

            Play.Click("DfScene_MainGame.OnClick_Help");
            Assert.True(Play.Game.Setting.Popup_Help.activeSelf);
            Assert.Equal(0.0f, DfScene_MainGame.TimeScale);
            // The Continue index selects which popup closes: 1 is Help, 2 is Pause, which also
            // hides the blur, and 3 is Coming Soon.
            Play.Click("DfScene_MainGame.OnClick_Continue", 1);
            Assert.False(Play.Game.Setting.Popup_Help.activeSelf);
            Assert.Equal(1.0f, DfScene_MainGame.TimeScale);

            Play.Click("DfScene_MainGame.OnClick_Pause");
            Assert.True(Play.Game.Setting.Popup_Pause.activeSelf);
            Assert.True(DfRoot.Instance.UIBlurImage.gameObject.activeInHierarchy);
            Play.Click("DfScene_MainGame.OnClick_Continue", 2);
            Assert.False(Play.Game.Setting.Popup_Pause.activeSelf);
            Assert.False(DfRoot.Instance.UIBlurImage.gameObject.activeSelf);

            Play.Click("DfScene_MainGame.OnClick_OpenComingSoon");
            Assert.True(Play.Game.Setting.Popup_ComingSoon.activeSelf);
            Play.Click("DfScene_MainGame.OnClick_Continue", 3);
            Assert.False(Play.Game.Setting.Popup_ComingSoon.activeSelf);
        }

        [Fact]
        public void BackHome_RecordsStarsForSignedInPlayerAndOpensSubStages()
        {
            Play.StartGame();
            NetworkManager.isGuestLogin = false;
            // A score of 21000 is worth 2 stars, as in the score display test. Leaving a signed-in
            // game must store those 2 stars for grade 3, stage 1, sub-stage 1 and reset starCnt to
            // 0.
            Play.Game.StageInfo.Score = 21000;
            JEventHandler.ExecuteEvent("OnUpdateScore");
            Host.Wait(1.5f);

            Play.Click("DfScene_MainGame.OnClick_BackHome");
            Host.Wait(1.1f);
            Assert.Same(Play.Lobby, JScene.Current);
            Assert.True(Play.Shown(DfScene_Lobby.ePopupType.SubStageSelect));
            Assert.Equal(2, DfNetDataCenter.StageInfos[2, 0, 0].StarCount);
            Assert.Equal(0, DfScoreGroup.starCnt);
        }
    }
}
