/*
 * Result popup for the main game. On enable it blurs the UI behind it, shows the first result
 * layout with the stage's score, correct count and wrong count, and reports the clear to the
 * server unless the login is a guest. Exit refreshes the lobby sub-stage buttons from stored stage
 * data. It then fades out, changes to the lobby scene and fades back in one second later.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Zensator.GalriRio
{
    public class DfPopup_Result : DfBaseObject
    {
        public GameObject[] ResultRoot = new GameObject[2];
        public Sprite[] Sprites = new Sprite[2];
        public Image OutGlowImage;
        public Text[] ScoreTexts = new Text[2];
        public Text[] CorrectAnswerTexts = new Text[2];
        public Text[] WrongTexts = new Text[2];

        private static Color s_StarDefaultColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);

        private int _resultIdx;

        public void OnEnable()
        {
            Root.SetUIBlur(true, this.transform);

            _resultIdx = 0;

            for (int i = 0; i < 2; i++)
            {
                ResultRoot[i].SetActive(false);
            }
            ResultRoot[_resultIdx].SetActive(true);
            OutGlowImage.sprite = Sprites[_resultIdx];

            ScoreTexts[_resultIdx].text = Scene_MainGame.StageInfo.Score.ToString();
            CorrectAnswerTexts[_resultIdx].text = Scene_MainGame.StageInfo.CorrectAnswer.ToString();
            WrongTexts[_resultIdx].text = Scene_MainGame.StageInfo.Wrong.ToString();

            // The server takes 1-based grade, main stage and sub-stage numbers, so 1 is added to
            // each 0-based value.
            if (NetworkManager.isGuestLogin == false)
            {
                NetworkManager.StageClear((int)DfNetDataCenter.Grade + 1, (int)DfNetDataCenter.MainStage + 1, (int)DfNetDataCenter.SubStage + 1);
            }
        }

        public void OnDisable()
        {
        }

        public void OnClick_Exit()
        {
            // SE
            JEventHandler.ExecuteEvent<string>("OnClickButton", "Exit");

            // The lobby buttons are updated before the scene change, one for each sub-stage of the
            // current grade and main stage.
            for (int i = 0; i < (int)eSubStage.Max; i++)
            {
                Scene_Lobby.SubStage.StageInfos[i].InitInfo(DfNetDataCenter.StageInfos[(int)DfNetDataCenter.Grade,
                    (int)DfNetDataCenter.MainStage, i]);
            }

            Root.FadeOut(() =>
            {
                SceneManager.ChangeScene("DfScene_Lobby").WrapErrors();
                JScheduler.Instance.Schedule(1.0f, () =>
                {
                    Root.FadeIn();
                });
            });
        }

        /// <summary>
        /// Only fires the button sound event; RankInfo and SubStage do nothing else.
        /// </summary>
        public void OnClick_RankInfo()
        {
            // SE
            JEventHandler.ExecuteEvent<string>("OnClickButton", "RankInfo");
        }

        public void OnClick_SubStage()
        {
            // SE
            JEventHandler.ExecuteEvent<string>("OnClickButton", "SubStage");
        }
    }
}
