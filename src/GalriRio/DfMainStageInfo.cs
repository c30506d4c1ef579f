/*
 * Shows a main stage button's lock and star state: a locked stage disables the button, and the
 * first starCount of the three stars get the on sprite, so 2 gives on, on, off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.GalriRio
{
    public class DfMainStageInfo : DfBaseObject
    {
        // Inspector Interface
        public Button Button;
        public Image[] StarImages = new Image[3];

        public void InitInfo(bool isLock, int starCount)
        {
            this.Button.interactable = !isLock;

            for (int i = 0; i < 3; i++)
            {
                StarImages[i].sprite = (i < starCount) ? Root.ResourceSetting.StarOnSprite : Root.ResourceSetting.StarOffSprite;
            }
        }
    }
}
