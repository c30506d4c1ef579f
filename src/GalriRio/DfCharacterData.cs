/*
 * Holds a talk character's abnormal, slide rate, portrait image and spoken line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.GalriRio
{
    public class DfCharacterData : MonoBehaviour
    {
        public DfAbnormal Abnormal;
        public Vector2 MoveRate;
        public Image CharacterImage;
        public string Talk;
    }
}
