/*
 * Gives the tests one way in: Start resets every static the tests touch and builds a fresh lobby,
 * and StartGame clicks through the lobby into a game. Board, Group and FindGroup read the text
 * board that the host prints, Paint writes a chosen layout back into the live blocks, and Solve
 * works out the right answer to the quiz on screen. The assembly attribute turns off parallel test
 * runs, because all of this state is static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Zensator.GalriRio;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Drives the game as a player does, through the host program's scene, clicks, taps and frames.
    static class Play
    {
        /// <summary>
        /// Start points Debug.Output here, so this list holds every logged line, including the
        /// "[sound] ..." cues that the tests search for.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        public static DfScene_Lobby Lobby => DfRoot.Instance.Manager.Lobby;
        public static DfScene_MainGame Game => DfRoot.Instance.Manager.MainGame;

        public static void Start(string url = "", int seed = 1)
        {
            // The log is cleared and rerouted before the scene is built, so that lines logged
            // during the build are captured too.
            Log.Clear();
            Debug.Output = Log.Add;
            NetworkManager.isLogin = false;
            // Every test starts as a guest, so stage clears are not reported unless a test clears
            // this flag itself.
            NetworkManager.isGuestLogin = true;
            NetworkManager.StageClears.Clear();
            Application.absoluteURL = url;
            Application.quitRequested = false;
            // A fixed seed makes the boards repeatable, so FindGroup and the expected layouts find
            // the same cells on every run.
            UnityEngine.Random.InitState(seed);
            DfScoreGroup.starCnt = 0;
            GameScene.Build();
            Engine.Frame(Host.FrameTime);
        }

        /// <summary>
        /// Host.Click returns null on success, so any other value fails the assertion; n carries
        /// the button's number, such as a grade, a stage or an option.
        /// </summary>
        public static void Click(string handler, int? n = null) => Assert.Null(Host.Click(handler, n));

        /// <summary>
        /// Popups is indexed by the enum's integer value.
        /// </summary>
        public static bool Shown(DfScene_Lobby.ePopupType popup) => Lobby.Setting.Popups[(int)popup].activeInHierarchy;

        /// <summary>Signs in as a guest, picks grade, main and sub-stage and presses OK.</summary>
        public static void StartGame(int grade = 3, int main = 1, int seed = 1, bool ok = true)
        {
            Start(seed: seed);
            Click("DfScene_Lobby.OnClick_GameStart");
            Click("DfScene_Lobby.OnClick_GradeSelect", grade);
            Click("DfScene_Lobby.OnClick_LobbyButton", 1);
            Click("DfScene_Lobby.OnClick_MainStage", main);
            Click("DfScene_Lobby.OnClick_SubStage", 1);
            // The 2.5 s wait covers the fade into the game. With ok false, the start popup stays
            // open and TimeScale stays 0.
            Host.Wait(2.5f);
            if (ok)
                Click("DfScene_MainGame.OnClick_OK");
        }

        /// <summary>
        /// Single throws unless exactly one active Text has this name.
        /// </summary>
        public static string Text(string name) => Engine.FindAll<UnityEngine.UI.Text>().Single(t => t.name == name && t.gameObject.activeInHierarchy).text;

        /// <summary>The board as the screen shows it, [row, col].</summary>
        public static char[,] Board()
        {
            // Each board cell takes two characters in the host's text, and only the first is kept,
            // so a row of 12 characters gives 6 cells and any mark in the second character is
            // dropped.
            var rows = Host.Board().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var board = new char[rows.Length, rows[0].Length / 2];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < board.GetLength(1); c++)
                    board[r, c] = rows[r][c * 2];
            return board;
        }

        /// <summary>The cells of the same-coloured group at (col, row).</summary>
        public static List<(int col, int row)> Group(char[,] board, int col, int row)
        {
            // The list is both the result and the work queue, so this is a breadth-first fill. A
            // neighbour joins only if it matches the starting cell's character.
            var group = new List<(int, int)> { (col, row) };
            for (int i = 0; i < group.Count; i++)
            {
                var (c, r) = group[i];
                foreach (var (nc, nr) in new[] { (c - 1, r), (c + 1, r), (c, r - 1), (c, r + 1) })
                {
                    // The bounds check stops the search at the board's edges, so a group never
                    // wraps from the end of one row onto the next.
                    if (0 <= nc && nc < board.GetLength(1) && 0 <= nr && nr < board.GetLength(0)
                        && board[nr, nc] == board[row, col] && !group.Contains((nc, nr)))
                        group.Add((nc, nr));
                }
            }
            return group;
        }

        /// <summary>A fruit cell whose group has at least (or, with lone, exactly) that many blocks.</summary>
        public static (int col, int row, int size) FindGroup(int size, bool lone = false)
        {
            // Cells are searched row by row from the top left, and the first match is returned;
            // only uppercase letters, which are fruits, can start a group.
            var board = Board();
            for (int r = 0; r < board.GetLength(0); r++)
            {
                for (int c = 0; c < board.GetLength(1); c++)
                {
                    if (!char.IsUpper(board[r, c]))
                        continue;
                    int n = Group(board, c, r).Count;
                    if (lone ? n == size : size <= n)
                        return (c, r, n);
                }
            }
            throw new Exception("no such group on\n" + Host.Board());
        }

        /// <summary>Taps a group that clears and lets the blocks settle.</summary>
        public static int TapGroup()
        {
            // Asking for at least MinDestroyBlockCount ensures the tap clears something; the 0.6 s
            // wait lets the refill finish.
            var (col, row, size) = FindGroup(Game.Level.MinDestroyBlockCount);
            Assert.Null(Host.Tap(col, row));
            Host.Wait(0.6f);
            return size;
        }

        /// <summary>Repaints the board: a letter a fruit colour's initial, # a stone.</summary>
        public static void Paint(params string[] rows)
        {
            // The width is taken from the first row, and each active block finds its cell by flat
            // index. An unknown letter makes First throw.
            int width = rows[0].Length;
            foreach (var block in Engine.FindAll<DfBlock>().Where(b => b.gameObject.activeInHierarchy))
            {
                char cell = rows[block.Index / width][block.Index % width];
                block.BlockType = cell == '#' ? eBlockType.Stone : eBlockType.Fruit;
                block.FruitType = cell == '#' ? eFruitType.None : Enum.GetValues<eFruitType>().First(f => f.ToString()[0] == cell);
                block.StoneType = cell == '#' ? eStoneType.Default : eStoneType.None;
            }
        }

        /// <summary>
        /// Index = col + row × Width; for example, (2, 3) on a 6-wide board is 20.
        /// </summary>
        public static DfBlock BlockAt(int col, int row) =>
            Engine.FindAll<DfBlock>().Single(b => b.gameObject.activeInHierarchy && b.Index == col + row * DfNetDataCenter.GetCurrentLevelInfo().Width);

        /// <summary>The option number a pupil who can count would pick for the shown question.</summary>
        public static int Solve()
        {
            var quiz = Game.Quiz.Setting;
            // The question is read as words: a number, an operator, a number, a fourth word, and
            // then either a number or "?". Any operator other than "+" is treated as
            // multiplication.
            var words = quiz.QuestionText.text.Split(' ');
            int a = int.Parse(words[0]), b = int.Parse(words[2]);
            int result = words[1] == "+" ? a + b : a * b;
            // A shown result makes it a true-or-false question: 2 * 3 with 5 gives 6 ≠ 5, so
            // option 2 is picked. With "?", the one-based index of the option whose text equals
            // the result is returned.
            if (words[4] != "?")
                return result == int.Parse(words[4]) ? 1 : 2;
            return Array.FindIndex(quiz.AnswerType1Texts, t => t.text == result.ToString()) + 1;
        }
    }
}
