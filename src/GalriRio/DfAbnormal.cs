/*
 * Data for one timed effect: its type, remaining seconds, stack count with its cap, and five
 * parameter values.
 */
using UnityEngine;

namespace Zensator.GalriRio
{
    public class DfAbnormal : MonoBehaviour
    {
        public eAbnormalType abnormalType;
        public float         Duration;
        public int           CurrentStackCount = 1;
        public int           MaxStackCount     = 1;
        public float[]       Param             = new float[5];
    }
}
