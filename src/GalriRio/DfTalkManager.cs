/*
 * Plays queued talk characters one at a time over the game. AddCharacter instantiates a character
 * prefab on one of two sides and queues its data. Update takes the next character, opens the text
 * frame and sets DfScene_MainGame.TimeScale to 0 if needed, then fades and slides the portrait in
 * while its line types out. Half a second later the portrait slides back out, and the frame closes
 * if no one else is waiting. On exit the object is destroyed and OnActiveAbnormal fires with its
 * Abnormal; TimeScale returns to 1 only when the frame fully closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Zensator.GalriRio
{
    public class DfTalkManager : DfBaseObject
    {
        [System.Serializable]
        public class NSetting
        {
            public Image TextFrameImage;
            public Text TalkText;

            public GameObject[] CharacterPrefabs = new GameObject[3];
            public Transform[] Root = new Transform[3];

            public void Init()
            {
                TalkText.text = "";
                TextFrameImage.gameObject.SetActive(false);
                TextFrameImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                TalkText.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            }
        }

        /// <summary>
        /// Set by the first instance to wake. Later instances keep the existing one.
        /// </summary>
        public static DfTalkManager Instance;

        public NSetting Setting = new NSetting();

        private Queue<DfCharacterData> _characterDatas = new Queue<DfCharacterData>();
        /// <summary>
        /// _canEnter lets one character start at a time. _isExit marks a frame fade-out that a new
        /// entry can cancel.
        /// </summary>
        private bool _canEnter;
        private bool _isExit;
        private float _talkDelay = 1.0f;

        private int _startGuid = 1;

        public void Awake()
        {
            if (null == Instance)
            {
                Instance = this;
            }

            Init();
            Setting.Init();
        }

        public void Init()
        {
            _canEnter = true;
        }

        public void Update()
        {
            // Each pass sets _canEnter to false, so the loop body runs at most once per frame.
            while ((0 < _characterDatas.Count) && _canEnter)
            {
                _canEnter = false;
                Setting.TalkText.text = "";

                var characterData = _characterDatas.Dequeue();
                var charImage = characterData.CharacterImage;
                var dot = DOTween.Sequence();

                // A frame still fading out (_isExit) fades back in for the new character.
                if (Setting.TextFrameImage.gameObject.activeSelf == false || _isExit)
                {
                    _isExit = false;
                    Setting.TextFrameImage.gameObject.SetActive(true);
                    dot.Join(Setting.TextFrameImage.DOFade(0.9f, 0.5f))
                        .Join(Setting.TalkText.DOFade(1.0f, 0.5f));

                    DfScene_MainGame.TimeScale = 0.0f;
                }

                // Example: on a 1080-pixel-wide screen with MoveRate.x 0.3, the portrait slides to
                // anchored x 324 and later back out to -324.
                float moveX = Screen.width * characterData.MoveRate.x;
                dot.Join(charImage.DOFade(1.0f, 0.75f))
                    .Join(charImage.rectTransform.DOAnchorPosX(moveX, 0.75f))
                    .Join(Setting.TalkText.DOText(characterData.Talk, 1.0f, true))
                .OnComplete(() =>
                {
                    // _canEnter reopens before the exit tween, so the next character can enter
                    // while this one leaves. The frame closes only if the queue is empty at this
                    // moment.
                    JScheduler.Instance.Schedule(0.5f, () =>
                    {
                        _canEnter = true;
                        var dot2 = DOTween.Sequence();
                        float moveX2 = Screen.width * -characterData.MoveRate.x;
                        if ((_characterDatas.Count == 0) && Setting.TextFrameImage.gameObject.activeSelf)
                        {
                            _isExit = true;
                            var fade = Setting.TextFrameImage.DOFade(0.0f, 0.5f).OnComplete(() =>
                            {
                                // If a new character reopened the frame during this fade, _isExit
                                // was cleared. The frame then stays active and TimeScale stays 0.
                                if (!_isExit)
                                    return;
                                _isExit = false;
                                Setting.TextFrameImage.gameObject.SetActive(false);
                                DfScene_MainGame.TimeScale = 1.0f;
                            });
                            dot2.Join(fade);

                            dot2.Join(Setting.TalkText.DOFade(0.0f, 0.5f));
                        }

                        dot2.Join(charImage.DOFade(0.0f, 0.75f))
                            .Join(charImage.rectTransform.DOAnchorPosX(moveX2, 0.75f))
                            .OnComplete(() =>
                            {
                                // OnActiveAbnormal fires only after the portrait has left and been
                                // destroyed.
                                Destroy(characterData.gameObject);

                                JEventHandler.ExecuteEvent("OnActiveAbnormal", characterData.Abnormal);
                            });
                    });
                });
            }
        }

        public void AddCharacter(eCharacter character)
        {
            var template = Setting.CharacterPrefabs[(int)character];
            if (null == template)
            {
                return;
            }

            Transform root = null;
            float moveDirection = 1.0f;
            // The first root is used while it holds no character. Otherwise the character goes on
            // the third root, mirrored in scale and movement. Characters are destroyed only after
            // they leave, so overlapping entries land on the mirrored side.
            if (Setting.Root[0].childCount == 0)
            {
                root = Setting.Root[0];
            }
            else
            {
                root = Setting.Root[2];
                moveDirection = -1.0f;
            }

            var obj = Instantiate(template, root);
            Vector3 scale = obj.transform.localScale;
            scale.x *= moveDirection;
            obj.transform.localScale = scale;

            var charData = obj.GetComponent<DfCharacterData>();
            if (null == charData)
            {
                // A prefab without DfCharacterData leaves its instance in the scene without
                // queuing it.
                return;
            }

            charData.MoveRate *= moveDirection;
            // Starts transparent so the entry tween fades it in.
            charData.CharacterImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            _characterDatas.Enqueue(charData);
        }

        /// <summary>
        /// Returns 1, 2, 3 and so on, one higher per call on this instance.
        /// </summary>
        public int createGuid()
        {
            return _startGuid++;
        }
    }
}
