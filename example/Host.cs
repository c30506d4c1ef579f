// The host's part of the engine: runs frames and passes a player's clicks, typing and taps to the
// game, and shows the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zensator;
using Zensator.GalriRio;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Each frame advances game time by one thirtieth of a second.
        /// </summary>
        public const float FrameTime = 1.0f / 30.0f;

        //-- Wait: game time passes frame by frame
        public static void Wait(float seconds)
        {
            // The frame count is ceil(seconds / FrameTime - 0.001). The small subtraction stops
            // float error from adding a frame: 1 second gives 30 frames, not 31, and 10.1 seconds
            // gives 303. A zero or negative wait runs no frame.
            for (int i = 0; i < Math.Ceiling(seconds / FrameTime - 0.001); i++)
                Engine.Frame(FrameTime);
        }

        //-- Click: presses the button bound to Type.Method, only while it is on screen
        public static string Click(string handler, int? arg = null)
        {
            // The handler must have the exact form "Type.Method". The type is matched by its
            // simple name among the types in DfRoot's assembly, and the first match wins.
            var parts = handler.Split('.');
            var type = parts.Length == 2 ? typeof(DfRoot).Assembly.GetTypes().FirstOrDefault(t => t.Name == parts[0]) : null;
            var method = type?.GetMethod(parts[1]);
            if (method == null)
                return "no handler " + handler;
            // Only components whose object is active in the hierarchy count. When several are on
            // screen, the first one FindAll returns is used.
            var target = Engine.FindAll<Component>().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
            if (target == null)
                return handler + " is not on screen";
            var parameters = method.GetParameters();
            // A number is passed only when the method has parameters. A number given for a method
            // without parameters is ignored.
            if (parameters.Length > 0 && arg == null)
                return handler + " takes a number";
            try
            {
                method.Invoke(target, parameters.Length > 0 ? new object[] { arg.Value } : null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            // One frame runs after the call so its results show before the next command. Null
            // means success, and Program prints nothing for null.
            Engine.Frame(FrameTime);
            return null;
        }

        //-- Type: types into the input field named so (the sign-in popup is opened by scene wiring,
        //-- not by the game's code, so the field need not be on screen)
        public static string Type(string field, string text)
        {
            // The field is matched by its GameObject name and may be active or inactive; the first
            // match is used.
            var input = Engine.FindAll<InputField>().FirstOrDefault(f => f.name == field);
            if (input == null)
                return "no input field " + field;
            input.text = text;
            return null;
        }

        //-- Tap: the mouse goes to the cell's screen point and presses for one frame
        public static string Tap(int col, int row)
        {
            var cells = DfRoot.Instance.Manager.MainGame.Level.Setting.BlockBGRoot;
            // A tap needs the board to be showing; otherwise the level is treated as missing and
            // the tap is refused.
            var level = cells.gameObject.activeInHierarchy ? DfNetDataCenter.GetCurrentLevelInfo() : null;
            if (level == null || col < 0 || row < 0 || level.Width <= col || level.Height <= row)
                return "no board cell there";
            // Cells are named "BG " followed by col + row * Width. On a board 7 cells wide, col 2
            // row 3 is "BG 23".
            var cell = Enumerable.Range(0, cells.childCount).Select(cells.GetChild).First(c => c.name == "BG " + (col + row * level.Width));
            // The cell's world position becomes a screen point through the scene camera, and the
            // press lasts the one frame that follows.
            Input.Press(DfRoot.Instance.UnityCamera.WorldToScreenPoint(cell.position));
            Engine.Frame(FrameTime);
            return null;
        }

        //-- Show: the screen as text
        public static string Show()
        {
            var sb = new StringBuilder();
            var root = DfRoot.Instance;
            var game = root.Manager.MainGame;
            sb.AppendLine("scene: " + JScene.Current?.Name);

            // Lobby popups are listed in enum order, then the main game's popups, then FadeInOut
            // whenever its image is active.
            var popups = root.Manager.Lobby.Setting.Popups.Where(p => p.activeInHierarchy).Select(p => p.name).ToList();
            var s = game.Setting;
            popups.AddRange(new[] { s.Popup_RegenerateBlock, s.Popup_Result.gameObject, s.Popup_Help, s.Popup_Pause, s.Popup_Start, s.Popup_ComingSoon }
                .Where(p => p.activeInHierarchy).Select(p => p.name));
            if (root.Setting.FadeInOut.gameObject.activeInHierarchy)
                popups.Add("FadeInOut");
            sb.AppendLine("popups: " + string.Join(", ", popups));

            var board = game.Quiz.Setting.QuestionRoot;
            // The board counts as out once its y reaches HideHeight. It counts as in at y 0 or
            // below, and as sliding in between.
            bool boardOut = DfQuiz.NSetting.HideHeight <= board.anchoredPosition.y;
            if (board.gameObject.activeInHierarchy && !boardOut)
                sb.AppendLine($"quiz board: {(board.anchoredPosition.y <= 0.0f ? "in" : "sliding")}");
            // Empty texts are skipped, and so are texts inside the board while it is out. Line
            // breaks are printed as " / ".
            foreach (var text in Engine.FindAll<Text>().Where(t => t.gameObject.activeInHierarchy && t.text != "" && !(boardOut && t.SelfAndParents().Contains(board))))
                sb.AppendLine($"  {text.name}: {text.text.Replace("\n", " / ")}");

            var slots = Engine.FindAll<DfBaseObject>().Where(c => c.gameObject.activeInHierarchy && (c is DfMainStageInfo || c is DfSubStageInfo)).ToList();
            if (slots.Count > 0)
                sb.AppendLine("slots: " + string.Join("  ", slots.Select(slot)));

            if (s.PostMainGame.activeInHierarchy)
            {
                var score = s.PostMainGame.GetComponentInChildren<DfScoreGroup>();
                var info = game.StageInfo;
                sb.AppendLine($"gauge: {score.GaugeMain.fillAmount:0.00}  stars: {score.StarImages.Count(i => i.color.r > 0.5f)}/3");
                sb.AppendLine($"score {info.Score}  combo {info.Combo}  right {info.CorrectAnswer}  wrong {info.Wrong}  time scale {DfScene_MainGame.TimeScale}  timer scale {DfScene_MainGame.TimerTimeScale}");
                sb.Append(Board());
            }
            return sb.ToString();
        }

        static IEnumerable<Transform> SelfAndParents(this Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                yield return t;
        }

        static string slot(DfBaseObject slot)
        {
            var (button, stars) = slot is DfMainStageInfo main ? (main.Button, main.StarImages) : (((DfSubStageInfo)slot).Button, ((DfSubStageInfo)slot).StarImages);
            // Each star prints '*' when it shows StarOnSprite and '-' otherwise, giving lines such
            // as "MainStage2 **- locked".
            var lit = new string(stars.Select(i => i.sprite == DfRoot.Instance.ResourceSetting.StarOnSprite ? '*' : '-').ToArray());
            return $"{slot.name} {lit}{(button.interactable ? "" : " locked")}";
        }

        //-- Board: a letter a fruit colour, # stone, bomb s/h/v, . empty; ! after a hinted block
        public static string Board()
        {
            var level = DfNetDataCenter.GetCurrentLevelInfo();
            var blocks = new Dictionary<int, DfBlock>();
            // Blocks are keyed by Index, and a later block with the same index replaces an earlier
            // one.
            foreach (var block in Engine.FindAll<DfBlock>().Where(b => b.gameObject.activeInHierarchy))
                blocks[block.Index] = block;

            var sb = new StringBuilder();
            for (int y = 0; y < level.Height; y++)
            {
                for (int x = 0; x < level.Width; x++)
                {
                    blocks.TryGetValue(x + y * level.Width, out var block);
                    // Bomb letters follow eBombType order: Shape is s, Horizontal h, Vertical v. A
                    // fruit prints the first letter of its name, so Blue prints B and Orange
                    // prints O.
                    sb.Append(block == null ? '.' : block.IsStoneBlock ? '#' : block.IsBombBlock ? "shv"[(int)block.BombType] : block.FruitType.ToString()[0]);
                    sb.Append(block != null && block.Setting.Animator.lastTrigger == "Hint" ? '!' : ' ');
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
