/*
 * Sets up and removes one block on the board. Init copies a DfBlockData into the block: its kind
 * (fruit, bomb or stone), the one subtype that matches that kind, a sprite picked by that subtype,
 * its position, draw order, index and score. DestroyBlock plays a per-fruit effect for fruit
 * blocks, hides the object at once and destroys it half a second later. IsSameFruitType and
 * IsSameBlockType compare blocks by kind and subtype.
 */
using UnityEngine;

using Zensator;

namespace Zensator.GalriRio
{
    // 블럭
    public class DfBlock : DfBaseObject
    {
        // NSetting
        [System.Serializable]
        public class NSetting
        {
            public Animator                     Animator;
        }
        public NSetting                         Setting = new NSetting();
        public SpriteRenderer                   SpriteRenderer;


        //-- 필드
        private eBlockType                      _blockType = eBlockType.None;
        private eFruitType                      _fruitType = eFruitType.None;
        private eBombType                       _bombType = eBombType.None;
        private eStoneType                      _stoneType = eStoneType.None;

        /// <summary>
        /// Copied from blockData.Score in Init, so it holds 10 unless the data says otherwise.
        /// </summary>
        private int                             _score = 0;

        //-- 프로퍼티
        public int                              Index { get; set; } = -1;
        public eBlockType                       BlockType { get => _blockType; set => _blockType = value; }
        public eFruitType                       FruitType { get => _fruitType; set => _fruitType = value; }
        public eBombType                        BombType { get => _bombType; set => _bombType = value; }
        public eStoneType                       StoneType { get => _stoneType; set => _stoneType = value; }
        public bool                             IsStoneBlock { get => eBlockType.Stone == BlockType; }
        public bool                             IsFruitBlock => BlockType == eBlockType.Fruit;
        public bool                             IsBombBlock { get => eBlockType.Bomb == BlockType; }
        //-- 본문

        // Init
        public void Init(DfBlockData blockData)
        {
            BlockType = blockData.BlockType;

            // All three subtypes are cleared first so only the one for the current BlockType holds
            // a value; a block reused from fruit to bomb would otherwise keep its old FruitType,
            // which IsSameFruitType still compares.
            FruitType = eFruitType.None;
            BombType = eBombType.None;
            StoneType = eStoneType.None;

            switch (BlockType)
            {
                case eBlockType.Fruit:
                    FruitType = blockData.FruitType;
                    // Sprite arrays are indexed by the enum's integer value, so their order must
                    // follow the enum; a kind with no case here keeps whatever sprite it already
                    // had.
                    SpriteRenderer.sprite = Resources.FruitSprites[(int)FruitType];

                    break;

                case eBlockType.Bomb:
                    BombType = blockData.BombType;

                    SpriteRenderer.sprite = Resources.BombSpirtes[(int)BombType];
                    break;

                case eBlockType.Stone:
                    StoneType = blockData.StoneType;
                    SpriteRenderer.sprite = Resources.StoneSprites[(int)StoneType];
                    break;
            }

            // Position, draw order, index and score are applied whatever the block kind.
            transform.position = blockData.Position;
            SpriteRenderer.sortingOrder = blockData.SortingOrder;
            Index = blockData.Index;

            _score = blockData.Score;
        }

        // DestroyBlock
        public bool DestroyBlock()
        {
            if (IsFruitBlock)
            {
                // Both the effect prefab and its parent root are picked by FruitType, so each
                // fruit has its own effect and root.
                var efx = DfEffectManager.Instance.Add<DfEffectBase>(DfEffectManager.Instance.Prefabs.DestroyBlocks[(int)FruitType], DfEffectManager.Instance.ObjectRoot.DestroyRoots[(int)FruitType]);
                efx.transform.position = transform.position;
            }
            // Hiding the object at once turns off its collider, so clicks in the next half second
            // no longer hit it; the real Destroy waits for the scheduled callback.
            gameObject.SetActive(false);
            JScheduler.Instance.Schedule(0.5f, () =>
            {
                Destroy(gameObject);
            });
            return true;
        }

        // IsSameFruitType
        public bool IsSameFruitType(eFruitType fruitType)
        {
            return FruitType == fruitType;
        }

        // IsSameBlockType
        public static bool IsSameBlockType(DfBlock src, DfBlock dst)
        {
            // A missing block never matches.
            if (null == src || null == dst)
                return false;

            if (src.BlockType == dst.BlockType)
            {
                switch (src.BlockType)
                {
                    case eBlockType.Fruit:
                        return (src.FruitType == dst.FruitType);

                    case eBlockType.Stone:
                        return (src.StoneType == dst.StoneType);

                    // Two bombs never match, even with the same BombType: break falls through to
                    // the false below, as do blocks of different kinds.
                    case eBlockType.Bomb:
                        break;
                }
            }

            return false;
        }
    }
}
