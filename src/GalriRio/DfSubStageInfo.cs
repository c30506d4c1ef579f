/*
 * Shows one sub-stage button from its network data. The button works only when the stage is
 * unlocked, and the first StarCount of the three stars use the on sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.GalriRio
{
    public class DfSubStageInfo : DfBaseObject
    {
        public Button Button;
        public Image[] StarImages = new Image[3];

        public void InitInfo(DfNetData_StageInfo netData)
        {
            // Null data leaves the button and stars unchanged.
            if (netData == null)
            {
                return;
            }

            this.Button.interactable = !netData.IsLock;

            for (int i = 0; i < 3; i++)
            {
                StarImages[i].sprite = (i < netData.StarCount) ? Root.ResourceSetting.StarOnSprite : Root.ResourceSetting.StarOffSprite;
            }
        }
    }
}
