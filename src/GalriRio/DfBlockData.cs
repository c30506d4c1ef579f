/*
 * Plain data that DfBlock.Init reads to set a block's kind, subtypes, position, draw order, index
 * and score, which defaults to 10.
 */
using UnityEngine;

namespace Zensator.GalriRio
{
    // 블럭 데이터
    public class DfBlockData
    {
        public eBlockType           BlockType;
        public eFruitType           FruitType;
        public eBombType            BombType;
        public eStoneType           StoneType;
        public Vector3              Position;
        public int                  SortingOrder;
        public int                  Index;

        public int                  Score = 10;

    }
}
