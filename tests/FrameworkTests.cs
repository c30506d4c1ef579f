/*
 * Runs xUnit facts that drive the game framework through public calls and check the results: quiz
 * import from an in-memory workbook, pooled effects, scene switching and groups, events, the
 * scheduler, sound, and a window example's console output. Four of the five first call Play.Start
 * or Play.StartGame, and three then move time forward with Host.Wait or Engine.Frame, asserting
 * state between steps. Log lines are read from Play.Log; the window fact reads captured console
 * output instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using MiniExcelLibs;
using UnityEngine;
using Xunit;
using Zensator;
using Zensator.GalriRio;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void QuizImport_DropsBadRowsCountsRepeatsAndIndexesAnswers()
        {
            Play.Start();
            // ElementAtOrDefault leaves P3 and P4 null when only two options are given, as for the
            // OX and ESSAY rows.
            Func<object, string, int, string, string, string[], Dictionary<string, object>> row = (key, type, grade, question, answer, options) =>
                new Dictionary<string, object>
                {
                    ["Key"] = key, ["QuizType"] = type, ["Grade"] = grade, ["Stage"] = 1, ["SubStage"] = 1, ["RewardGold"] = 0, ["RewardScore"] = 0,
                    ["Question"] = question, ["Answer"] = answer, ["P1"] = options[0], ["P2"] = options[1], ["P3"] = options.ElementAtOrDefault(2), ["P4"] = options.ElementAtOrDefault(3),
                };
            string[] pick = { "1", "2", "3", "4" };
            // Each row tests one import rule: keys 2 and 3 have grades that are dropped, key 4's
            // answer "9" matches no option, key 7 has an unknown type and key 5 repeats key 1's
            // question, which leaves keys 1 and 6.
            var sheet = new[]
            {
                row(1, "PICK", 3, "kept", "3", pick),
                row(2, "PICK", 2, "grade 2", "3", pick),
                row(3, "PICK", 7, "grade 7", "3", pick),
                row(4, "PICK", 3, "no answer", "9", pick),
                row(5, "PICK", 3, "kept", "2", pick),
                row(6, "OX", 4, "filed by grade", "X", new[] { "O", "X" }),
                row(7, "ESSAY", 3, "unknown type", "O", new[] { "O", "X" }),
            };
            using var stream = new MemoryStream();
            // All rows sit on the Grade3 sheet, yet key 6 is expected under grade 4, so filing
            // follows each row's Grade column, not its sheet.
            stream.SaveAs(new Dictionary<string, object> { ["Grade3"] = sheet, ["Grade4"] = sheet.Take(0), ["Grade5"] = sheet.Take(0), ["Grade6"] = sheet.Take(0) });

            DfDataInfoManager.LoadAll(new TextAsset(stream.ToArray()));

            Assert.Equal(new[] { 3, 4 }, DfDataInfoManager.QuizDatas.Keys.OrderBy(k => k));
            var kept = Assert.Single(DfDataInfoManager.QuizDatas[3]);
            // AnswerIndex counts from 1: "3" is the third of options 1 to 4, and on the next line
            // "X" is the second of O and X.
            Assert.Equal((1, 3), (kept.Key, kept.AnswerIndex));
            Assert.Equal(2, Assert.Single(DfDataInfoManager.QuizDatas[4]).AnswerIndex);
            Assert.Contains(Play.Log, l => l.Contains("[Grade 3]: TotalQuizCount: 1 | Overlap QuizCount: 1"));
        }

        [Fact]
        public void EffectPool_HandsOutTakesBackAndFollowsTimeScale()
        {
            Play.StartGame();
            var effects = DfEffectManager.Instance;
            effects.Prefabs.StarGoal.AddComponent<TrailRenderer>();
            var effect = effects.Add<DfEffectBase>(effects.Prefabs.StarGoal);
            Assert.True(effect.gameObject.activeInHierarchy);
            // The effect is active at 0.9 s but off by 1.2 s, so it ends itself between the two.
            Host.Wait(0.9f);
            Assert.True(effect.gameObject.activeSelf);
            Host.Wait(0.3f);
            Assert.False(effect.gameObject.activeSelf);

            Assert.Same(effect, effects.Add<DfEffectBase>(effects.Prefabs.StarGoal));
            Assert.True(effect.gameObject.activeInHierarchy);
            Assert.True(effect.GetComponent<TrailRenderer>().emitting);
            // Reads the private _activeEffects field by name, so renaming that field makes this
            // line throw; Single shows the reused instance is listed once under StarGoal.
            var listed = (Dictionary<string, List<DfEffectBase>>)typeof(DfEffectManager).GetField("_activeEffects", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(effects);
            Assert.Single(listed["StarGoal"]);
            Play.Game.SetTimeScale(0.5f);
            Assert.Equal(0.5f, effect.GetComponent<ParticleSystem>().main.simulationSpeed);
        }

        [Fact]
        public void SceneManager_ChangesFindsRemovesAndGroups()
        {
            Play.Start();
            var scenes = JSceneManager.Instance;
            var extra = GameScene.Go("Extra", scenes.transform, false).AddComponent<JScene>();
            scenes.AddScene(extra);
            Assert.Same(extra, scenes.FindScene("Extra"));

            bool changed = false;
            // Result true means the switch happened: the callback has run, the new scene is active
            // and the lobby is hidden.
            Assert.True(scenes.ChangeScene(extra, () => changed = true).Result);
            Assert.True(changed && extra.gameObject.activeSelf);
            Assert.False(Play.Lobby.gameObject.activeSelf);
            Assert.False(scenes.ChangeScene("Extra", () => changed = false).Result);
            Assert.True(changed);
            Assert.False(scenes.ChangeScene("Nowhere").Result);
            Assert.Contains("error: NULL scene", Play.Log);
            Assert.True(scenes.ChangeScene<DfScene_Lobby>().Result);
            Assert.Same(Play.Lobby, scenes.ActiveScene);

            var lobby = Play.Lobby;
            lobby.AddGroupGameObject("Fx");
            var go = new GameObject("Spark");
            lobby.AttachToGroup("Fx", go);
            Assert.Same(lobby.GetGroupGameObject("Fx").transform, go.transform.parent);
            // Destruction is checked only after one Engine.Frame, so clearing groups and removing
            // the scene may wait for that frame.
            lobby.ClearGroups();
            scenes.RemoveScene(extra);
            Engine.Frame(Host.FrameTime);
            Assert.Null(lobby.GetGroupGameObject("Fx"));
            Assert.True(go == null && extra == null);
            Assert.Null(scenes.FindScene("Extra"));
        }

        [Fact]
        public void EventsSchedulerAndSound_RunAsCalled()
        {
            Play.Start();
            var got = new List<int>();
            Action<int> handler = got.Add;
            JEventHandler.RegisterEvent("Test", handler);
            JEventHandler.ExecuteEvent("Test", 4);
            // Once the handler is unregistered, 5 is never recorded, and executing an event that
            // nobody registered must not throw.
            JEventHandler.UnregisterEvent("Test", handler);
            JEventHandler.ExecuteEvent("Test", 5);
            JEventHandler.ExecuteEvent("Nobody");
            Assert.Equal(new[] { 4 }, got);

            int once = 0, every = 0;
            // Fires once at 0.5 s: not by 0.4 s, once by 0.6 s, and never again.
            JScheduler.Instance.Schedule(0.5f, () => once++);
            // 18 calls over 0.6 s is one per 1/30 s of waited time, so 0.1 s after restarting adds
            // 3, giving 21; while stopped, the count holds.
            var repeat = JScheduler.Instance.Repeat(0.0f, () => every++);
            Host.Wait(0.4f);
            Assert.Equal(0, once);
            Host.Wait(0.2f);
            Assert.Equal(1, once);
            Assert.Equal(18, every);
            repeat.Stop();
            Host.Wait(0.2f);
            Assert.Equal(18, every);
            repeat.Repeat();
            Host.Wait(0.1f);
            Assert.Equal(21, every);
            Assert.Equal(1, once);

            JSoundManager.Instance.PlayBGM("Theme");
            JSoundManager.Instance.PlayEffectSync("Pop");
            Assert.Equal(new[] { "[sound] Theme (loop)", "[sound] Pop" }, Play.Log.TakeLast(2));
        }

        [Fact]
        public void WindowExample_ProgressLockUnlockGroupsListToggleClose()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { WindowsExample.Run(); }
            finally { Console.SetOut(console); }

            // The progress line may appear anywhere, while the twelve lines after the first must
            // match in order; 0.456 shows as "46 %", which is 45.6 rounded.
            var lines = output.ToString().Split(Environment.NewLine);
            Assert.Contains("progress 0.456: slider 0.456, text \"46 %\"", lines);
            Assert.Equal(new[]
            {
                "locked: Ok- Cancel- Prev- Next-",
                "lock timed out: error action run",
                "after 10 s: Ok+ Cancel+ Prev+ Next+",
                "locked again: Ok- Cancel- Prev- Next-",
                "unlock: all closed = False, Ok+ Cancel+ Prev+ Next+",
                "Ok's group disabled: Ok- Cancel- Prev+ Next+",
                "group enabled: Ok+ Cancel+ Prev+ Next+",
                "list: Item1, Item2, Item3",
                "Item2 removed: Item1, Item3",
                "toggle: open = False",
                "toggle: open = True, percent \"0 %\"",
                "closed through JWindowManager: active = False",
            }, lines.Skip(1).Take(12));
        }
    }
}
