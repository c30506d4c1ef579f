/*
 * Top-level object that holds the scene and sound managers, the lobby and main game scenes, shared
 * sprites, a full-screen fade image and a blur image. On wake it sets itself as Instance if none
 * exists, falls back to the main camera, and loads the data tables from the assigned JSON. On
 * enable it hides the fade image, turns off the blur, plays a click sound for every
 * "OnClickButton" event and switches to the start scene. FadeOut and FadeIn tween the fade image's
 * alpha over one second and then call back.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.GalriRio
{
    public class DfRoot : MonoBehaviour
    {
        [Serializable]
        public class NManager
        {
            public JSceneManager  SceneManager;
            public JSoundManager  SoundManager;

            public DfScene_Lobby  Lobby;
            public DfScene_MainGame MainGame;
        }

        [Serializable]
        public class NSetting
        {
            public const  string DefaultScene = "DfScene_Lobby";
            public        string StartScene   = "DfScene_Lobby";

            public Image            FadeInOut;

            public TextAsset        DataInfoJson;
            /// <summary>
            /// Hides the fade image, which FadeIn then treats as already faded in.
            /// </summary>
            public void Init()
            {
                this.FadeInOut.gameObject.SetActive(false);
            }
        }

        [Serializable]
        public class NResourceSetting
        {
            public Sprite    StarOnSprite;
            public Sprite    StarOffSprite;

            public Sprite[]  FruitSprites = new Sprite[(int)eFruitType.Count];
            public Sprite[]  BombSpirtes  = new Sprite[3];
            public Sprite[]  StoneSprites = new Sprite[1];
        }

        public static DfRoot      Instance;

        public Camera             UnityCamera;
        public Image             UIBlurImage;

        public NManager           Manager         = new NManager();
        public NSetting           Setting         = new NSetting();
        public NResourceSetting   ResourceSetting = new NResourceSetting();

        public void Awake()
        {
            if(null == Instance)
            {
                Instance = this;
            }

            if (UnityCamera == null)
            {
                UnityCamera = Camera.main;
            }
            
            // Data loads in Awake, which Unity runs before this object's OnEnable starts the first
            // scene, so that scene can read it.
            DfDataInfoManager.LoadAll(Setting.DataInfoJson);
            DfNetDataCenter.InitDatas();
        }

        public void OnEnable()
        {
            this.Setting.Init();
            
            this.SetUIBlur(false);

            JEventHandler.RegisterEvent<string>("OnClickButton", this.OnClick_Button);

            Manager.SceneManager.ChangeScene(this.Setting.StartScene).WrapErrors();
        }

        public void OnDisable()
        {
            JEventHandler.UnregisterEvent<string>("OnClickButton", this.OnClick_Button);
        }

        /// <summary>
        /// When a parent is given, the blur image moves under it at siblingIndex, drawing above
        /// earlier siblings and below later ones. Turning the blur off leaves the image under its
        /// last parent.
        /// </summary>
        public void SetUIBlur(bool active, Transform parent = null, int siblingIndex = 0, float radius = 5.0f)
        {
            if(active)
            {
                if(null != parent)
                {
                    this.UIBlurImage.transform.SetParent(parent);
                    this.UIBlurImage.transform.SetSiblingIndex(siblingIndex);
                }

                this.UIBlurImage.material.SetFloat("_Radius", radius);
            }

            this.UIBlurImage.gameObject.SetActive(active);
        }

        public void FadeOut(Action onComplete = null)
        {
            this.Setting.FadeInOut.gameObject.SetActive(true);
            // Alpha goes to 1 over one second with InCirc easing, starting from whatever alpha the
            // image has.
            this.Setting.FadeInOut.DOFade(1.0f, 1.0f).SetEase(Ease.InCirc).onComplete = () =>
            {
                if(null != onComplete)
                    onComplete();
            };
        }

        public void FadeIn(Action onComplete = null)
        {
            // A hidden image counts as already faded in, so the callback runs at once.
            if(!this.Setting.FadeInOut.gameObject.activeSelf)
            {
                if(null != onComplete)
                    onComplete();
                return;
            }

            // The callback runs before the image is hidden, so it still sees the image active at
            // alpha 0.
            this.Setting.FadeInOut.DOFade(0.0f, 1.0f).SetEase(Ease.InCirc).onComplete = () =>
            {
                if(null != onComplete)
                    onComplete();

                this.Setting.FadeInOut.gameObject.SetActive(false);
            };
        }

        public void OnClick_Button(string log)
        {
            // The name passed in is ignored, and every click plays the same sound.
            JSoundManager.Instance.PlayEffectSync("ButtonClick3", 0.9f);
        }

        public void OnClick_RankInfoClose()
        {
            // Forwarded only while the lobby is the current scene.
            if(JScene.Current is DfScene_Lobby)
                this.Manager.Lobby.OnClick_RankInfoClose();
        }
    }
}
