// The host's part of the engine: builds the game's scene in code, as Unity would load it. Every
// object is made under an inactive root and wired first; activating the root starts the game.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Zensator;
using Zensator.GalriRio;

namespace Example
{
    /// <summary>
    /// Every part of the scene is created here in code, and other code finds the parts through the
    /// fields set on DfRoot, the managers and each component's Setting. Host reads many of the
    /// names and field slots chosen here, so renaming an object or moving a slot can change what
    /// Host shows or finds.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// The path is relative to the program's base directory, not to the working directory. A
        /// missing file makes File.ReadAllBytes throw in Build, so the scene is never made.
        /// </summary>
        public const string QuizTablePath = "Resources/DataInfo/QuizTable.xlsx";

        //-- Build: a new scene, started
        public static GameObject Build()
        {
            Engine.Reset();
            var root = new GameObject("Root");
            // The root goes inactive before any component is added. Components added below
            // therefore wait until the SetActive(true) at the end, when every field they read has
            // been filled.
            root.SetActive(false);
            var rootT = root.transform;

            // The scheduler and the managers sit on the root itself, so they start at the same
            // moment as the rest of the scene.
            root.AddComponent<JScheduler>();
            var sound = root.AddComponent<JSoundManager>();
            var windows = root.AddComponent<JWindowManager>();
            var scenes = root.AddComponent<JSceneManager>();
            var dfRoot = root.AddComponent<DfRoot>();

            // Host.Tap turns board cells into screen points through this camera, because it is the
            // one stored as dfRoot.UnityCamera.
            var camera = Go("Main Camera", rootT).AddComponent<Camera>();
            // An orthographic size of 7 shows 14 world units of height. Placing the camera at y -1
            // moves that view one unit down, and z -10 keeps the camera in front of sprites at z
            // 0.
            camera.orthographicSize = 7.0f;
            camera.transform.position = new Vector3(0, -1, -10);
            dfRoot.UnityCamera = camera;

            var canvas = Go("PostCanvas", rootT).AddComponent<Canvas>();
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            windows.PostCanvas = canvas;
            dfRoot.Setting.FadeInOut = Ui<Image>("FadeInOut", canvas.transform);
            // Alpha 0 makes the fade image start fully see-through, so it covers nothing until a
            // fade changes its colour.
            dfRoot.Setting.FadeInOut.color = new Color(0, 0, 0, 0);
            dfRoot.UIBlurImage = Ui<Image>("UIBlur", canvas.transform);
            dfRoot.UIBlurImage.material = new Material { name = "Blur" };
            dfRoot.Setting.DataInfoJson = new TextAsset(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, QuizTablePath))) { name = "QuizTable" };

            var res = dfRoot.ResourceSetting;
            res.StarOnSprite = new Sprite("StarOn");
            res.StarOffSprite = new Sprite("StarOff");
            // Each sprite is named after its fruit value: index 0 becomes "Blue" and index 1
            // becomes "Red". The length of the FruitSprites array, not the enum, sets how many
            // sprites are made.
            for (int i = 0; i < res.FruitSprites.Length; i++)
                res.FruitSprites[i] = new Sprite(((eFruitType)i).ToString());
            // Names join "Bomb" with the bomb value, so index 0 gives "BombShape" and index 2
            // gives "BombVertical".
            for (int i = 0; i < res.BombSpirtes.Length; i++)
                res.BombSpirtes[i] = new Sprite("Bomb" + (eBombType)i);
            // Only the first stone slot is filled, which matches eStoneType having the single
            // value Default.
            res.StoneSprites[0] = new Sprite("Stone");

            // Prefabs is created inactive. The templates built under it stay off and hidden, and
            // they are only handed to other components as prefab references.
            var prefabs = Go("Prefabs", rootT, false).transform;
            dfRoot.Manager.SceneManager = scenes;
            dfRoot.Manager.SoundManager = sound;
            // The lobby is built before the main game, and both go under the root, so both wait
            // for the final activation.
            dfRoot.Manager.Lobby = buildLobby(rootT);
            dfRoot.Manager.MainGame = buildMainGame(rootT, prefabs);

            root.SetActive(true);
            return root;
        }

        //-- Lobby
        static DfScene_Lobby buildLobby(Transform parent)
        {
            // The lobby's popups all go under PostLobby, and each is stored at the index of its
            // ePopupType value.
            var lobby = Go("DfScene_Lobby", parent).AddComponent<DfScene_Lobby>();
            var post = Go("PostLobby", lobby.transform);
            lobby.Setting.PostLobby = post;
            // Each popup is named after its ePopupType value and stored at that same index. The
            // lookups below and Host.Show both depend on this order.
            for (int i = 0; i < (int)DfScene_Lobby.ePopupType.Max; i++)
                lobby.Setting.Popups[i] = Go(((DfScene_Lobby.ePopupType)i).ToString(), post.transform);

            var login = lobby.Setting.Popups[(int)DfScene_Lobby.ePopupType.Login].transform;
            lobby.LoginInfo.Id = Ui<InputField>("Id", login);
            lobby.LoginInfo.Password = Ui<InputField>("Password", login);

            var mainSelect = lobby.Setting.Popups[(int)DfScene_Lobby.ePopupType.MainStageSelect].transform;
            // The number of slots comes from the StageInfos array. Names are 1-based, so index 0
            // becomes "MainStage1".
            for (int i = 0; i < lobby.MainStage.StageInfos.Length; i++)
            {
                // Each slot gets its own Button and star images. Host.Show reads both to print lit
                // stars and the word locked.
                var slot = Go("MainStage" + (i + 1), mainSelect).AddComponent<DfMainStageInfo>();
                slot.Button = slot.gameObject.AddComponent<Button>();
                stars(slot.StarImages, slot.transform);
                lobby.MainStage.StageInfos[i] = slot;
            }

            var subSelect = lobby.Setting.Popups[(int)DfScene_Lobby.ePopupType.SubStageSelect].transform;
            lobby.SubStage.StageTitle = Ui<Text>("StageTitle", subSelect);
            // Sub-stage slots follow the same pattern under the SubStageSelect popup, named
            // "SubStage1" and up.
            for (int i = 0; i < lobby.SubStage.StageInfos.Length; i++)
            {
                var slot = Go("SubStage" + (i + 1), subSelect).AddComponent<DfSubStageInfo>();
                slot.Button = slot.gameObject.AddComponent<Button>();
                stars(slot.StarImages, slot.transform);
                lobby.SubStage.StageInfos[i] = slot;
            }
            return lobby;
        }

        //-- Main game
        static DfScene_MainGame buildMainGame(Transform parent, Transform prefabs)
        {
            var go = Go("DfScene_MainGame", parent);
            var game = go.AddComponent<DfScene_MainGame>();
            // Level and Quiz sit on the same GameObject as the main-game scene component and are
            // also stored on it.
            var level = game.Level = go.AddComponent<DfLevel>();
            var quiz = game.Quiz = go.AddComponent<DfQuiz>();

            level.Setting.BlockBGRoot = Go("BlockBGRoot", go.transform).transform;
            level.Setting.BlockMainRoot = Go("BlockMainRoot", go.transform).transform;
            // The cell background template shows the "Cell" sprite. The block template below gets
            // a SpriteRenderer, an Animator and a BoxCollider2D.
            level.Setting.BlockBGPrefab = Go("BlockBG", prefabs);
            level.Setting.BlockBGPrefab.AddComponent<SpriteRenderer>().sprite = new Sprite("Cell");
            var block = Go("Block", prefabs).AddComponent<DfBlock>();
            block.SpriteRenderer = block.gameObject.AddComponent<SpriteRenderer>();
            block.SpriteRenderer.sprite = new Sprite("Block");
            // Host.Board reads this Animator's lastTrigger to mark hinted blocks with "!".
            block.Setting.Animator = block.gameObject.AddComponent<Animator>();
            block.gameObject.AddComponent<BoxCollider2D>();
            level.Setting.BlockMainPrefab = block.gameObject;
            // Level.Spacing is set to 0.1 world units on both axes.
            level.Spacing = new Vector2(0.1f, 0.1f);

            var s = game.Setting;
            var post = s.PostMainGame = Go("PostMainGame", go.transform);
            var postT = post.transform;
            s.ComboRoot = Go("ComboRoot", postT).transform;
            // The combo template is a Text under the inactive Prefabs object, and ComboRoot is the
            // place given for combos.
            s.ComboPrefab = Ui<Text>("Combo", prefabs).gameObject;

            //-- Quiz board
            var board = quiz.Setting.QuestionRoot = Ui<Image>("QuizBoard", postT).rectTransform;
            quiz.Setting.QuestionText = Ui<Text>("Question", board);
            // The slot order follows eQuizType: index 0 (PICK) holds the four option texts and
            // index 1 (OX) holds the O and X images.
            quiz.Setting.AnswerRoots[0] = Go("PickAnswers", board);
            quiz.Setting.AnswerRoots[1] = Go("OXAnswers", board);
            for (int i = 0; i < 4; i++)
                quiz.Setting.AnswerType1Texts[i] = Ui<Text>("Answer" + (i + 1), quiz.Setting.AnswerRoots[0].transform);
            quiz.Setting.AnswerType2Images[0] = Ui<Image>("O", quiz.Setting.AnswerRoots[1].transform);
            quiz.Setting.AnswerType2Images[1] = Ui<Image>("X", quiz.Setting.AnswerRoots[1].transform);
            // OXImage index 0 is named RightMark and index 1 is named WrongMark.
            quiz.Setting.OXImage[0] = Ui<Image>("RightMark", board);
            quiz.Setting.OXImage[1] = Ui<Image>("WrongMark", board);

            //-- Talk and characters
            var talk = Go("TalkManager", postT).AddComponent<DfTalkManager>();
            talk.Setting.TextFrameImage = Ui<Image>("TalkFrame", talk.transform);
            talk.Setting.TalkText = Ui<Text>("Talk", talk.Setting.TextFrameImage.transform);
            // Three character roots are made, named "CharacterRoot1" to "CharacterRoot3".
            for (int i = 0; i < 3; i++)
                talk.Setting.Root[i] = Go("CharacterRoot" + (i + 1), talk.transform).transform;
            // The arguments are the abnormal type, duration, maximum stack count and Param[0].
            // Character1 gets Score for 10 seconds with up to 3 stacks and Param[0] 2.0.
            talk.Setting.CharacterPrefabs[0] = character(prefabs, "Character1", "Double score for 10 seconds!", eAbnormalType.Score, 10.0f, 3, 2.0f);
            talk.Setting.CharacterPrefabs[1] = character(prefabs, "Character2", "I stop the clock for 5 seconds!", eAbnormalType.Timer, 5.0f, 1, 0.0f);
            // Param[0] holds the bomb type cast to float here: Horizontal is 1, so Param[0] is
            // 1.0.
            talk.Setting.CharacterPrefabs[2] = character(prefabs, "Character3", "Here is a bomb block!", eAbnormalType.Bomb, 1.0f, 1, (float)eBombType.Horizontal);

            // The abnormal manager is added with no fields set here.
            Go("AbnormalManager", postT).AddComponent<DfAbnormalManager>();

            //-- Effects
            var effects = Go("EffectManager", postT).AddComponent<DfEffectManager>();
            effects.Prefabs.StarGoal = effect(prefabs, "StarGoal", 1.0f);
            // The six indexes are the fruit values Blue through Orange. Index 0 gives
            // "DestroyRootBlue" and a 0.5-second "BurstBlue" effect.
            for (int i = 0; i < 6; i++)
            {
                effects.ObjectRoot.DestroyRoots[i] = Go("DestroyRoot" + (eFruitType)i, effects.transform).transform;
                effects.Prefabs.DestroyBlocks[i] = effect(prefabs, "Burst" + (eFruitType)i, 0.5f);
            }

            //-- Score and timer
            var score = Go("ScoreGroup", postT).AddComponent<DfScoreGroup>();
            score.ScoreText = Ui<Text>("Score", score.transform);
            score.GaugeMain = Ui<Image>("GaugeMain", score.transform);
            score.GaugeTracking = Ui<Image>("GaugeTracking", score.transform);
            // The array is created first because stars only fills slots that already exist.
            // Host.Show prints the count out of 3 and treats a star as lit when its red channel is
            // above 0.5.
            score.StarImages = new Image[3];
            stars(score.StarImages, score.transform);
            var timer = Go("TimerGroup", postT).AddComponent<DfTimerGroup>();
            timer.TimerText = Ui<Text>("Timer", timer.transform);
            // The timer's RectTransform is the timer text's own rect, not a separate object.
            timer.TimerRectTransform = timer.TimerText.rectTransform;

            //-- Popups
            s.Popup_RegenerateBlock = Go("Popup_RegenerateBlock", postT);
            s.Popup_Result = Go("Popup_Result", postT).AddComponent<DfPopup_Result>();
            // Two result layouts are built, each with its own glow sprite "ResultGlow1" or
            // "ResultGlow2". Their texts share the names ResultScore, ResultRight and ResultWrong,
            // so Host.Show prints both under the same names.
            for (int i = 0; i < 2; i++)
            {
                var layout = s.Popup_Result.ResultRoot[i] = Go("Result" + (i + 1), s.Popup_Result.transform);
                s.Popup_Result.Sprites[i] = new Sprite("ResultGlow" + (i + 1));
                s.Popup_Result.ScoreTexts[i] = Ui<Text>("ResultScore", layout.transform);
                s.Popup_Result.CorrectAnswerTexts[i] = Ui<Text>("ResultRight", layout.transform);
                s.Popup_Result.WrongTexts[i] = Ui<Text>("ResultWrong", layout.transform);
            }
            s.Popup_Result.OutGlowImage = Ui<Image>("OutGlow", s.Popup_Result.transform);
            s.Popup_Help = Go("Popup_Help", postT);
            s.Popup_Pause = Go("Popup_Pause", postT);
            s.Popup_Start = Go("Popup_Start", postT);
            s.PopupStart_Text = Ui<Text>("StartText", s.Popup_Start.transform);
            s.Popup_ComingSoon = Go("Popup_ComingSoon", postT);
            return game;
        }

        /// <summary>
        /// Builds a character template that holds an Image, the talk line and a DfAbnormal carrying
        /// the given effect settings. MoveRate is always (0.25, 0).
        /// </summary>
        static GameObject character(Transform prefabs, string name, string talk, eAbnormalType type, float duration, int maxStack, float param)
        {
            var data = Go(name, prefabs).AddComponent<DfCharacterData>();
            data.CharacterImage = data.gameObject.AddComponent<Image>();
            data.Abnormal = data.gameObject.AddComponent<DfAbnormal>();
            data.Abnormal.abnormalType = type;
            data.Abnormal.Duration = duration;
            data.Abnormal.MaxStackCount = maxStack;
            data.Abnormal.Param[0] = param;
            data.Talk = talk;
            data.MoveRate = new Vector2(0.25f, 0.0f);
            return data.gameObject;
        }

        /// <summary>
        /// Builds an effect template that holds a ParticleSystem and a DfEffectBase with the given
        /// duration.
        /// </summary>
        static GameObject effect(Transform prefabs, string name, float duration)
        {
            var go = Go(name, prefabs);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<DfEffectBase>().Duration = duration;
            return go;
        }

        /// <summary>
        /// Fills every slot of the given array, named "Star1" and up. The array's existing length
        /// decides how many images are made.
        /// </summary>
        static void stars(Image[] images, Transform parent)
        {
            for (int i = 0; i < images.Length; i++)
                images[i] = Ui<Image>("Star" + (i + 1), parent);
        }

        //-- Helpers
        public static GameObject Go(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            // worldPositionStays set to false keeps the new object's local position, rotation and
            // scale instead of adjusting them to the parent.
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Makes a named child under parent and adds one component of type T to it.
        /// </summary>
        public static T Ui<T>(string name, Transform parent) where T : Component, new() => Go(name, parent).AddComponent<T>();
    }
}
