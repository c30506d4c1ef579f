/*
 * Builds and runs a match-three board: Init reads the current level info, lays out a grid of
 * background cells centred on the level offset, then fills a main block over each cell with
 * shuffled stones and fruit in a random subset of colours. If no move exists, the board is
 * regenerated. DestroyBlock collects a connected same-type group or a bomb's area and, if the
 * group is large enough, destroys and scores it. After a short delay, applyGravity drops blocks
 * and spawns new ones from above, and the board is regenerated again if no move remains. _blocks
 * is indexed x + y * Width with y = 0 as the top row, and a null entry marks an empty cell. Init
 * must run first, since every other method reads _levelInfo, _bgBlocks and _blocks.
 */
using System.Collections.Generic;
using DG.Tweening;
using Zensator;
using UnityEngine;
using UnityEngine.UI;
namespace Zensator.GalriRio
{
    public class DfLevel : DfBaseObject
    {
        /// <summary>
        /// Scene references set in the inspector. Both prefabs need a SpriteRenderer, because cell
        /// sizes are read from its bounds, and the main prefab must also carry a DfBlock.
        /// </summary>
        [System.Serializable]
        public class NSetting
        {
            public Transform BlockBGRoot;
            public Transform BlockMainRoot;
            public GameObject BlockBGPrefab;
            public GameObject BlockMainPrefab;
        }

        public NSetting Setting = new NSetting();
        
        /// <summary>
        /// One entry per cell in row-major order. A slot becomes null when its block is destroyed
        /// and stays empty until applyGravity fills it.
        /// </summary>
        private List<DfBlock> _blocks = new List<DfBlock>();
        /// <summary>
        /// Background cell objects in the same row-major order. Their positions are the reference
        /// positions used to place, move and spawn main blocks.
        /// </summary>
        private List<GameObject> _bgBlocks = new List<GameObject>();
        /// <summary>
        /// The group currently highlighted by ShowHintBlock, kept so that ResetHintBlock can clear
        /// its animation.
        /// </summary>
        private List<DfBlock> _hintBlocks = new List<DfBlock>();
        private bool _showHint = false;

        /// <summary>
        /// Fruit colours chosen for the current board. Every random fruit, whether created, spawned
        /// or given to a bomb, is drawn from this list.
        /// </summary>
        private List<eFruitType> _fruitTypes = new List<eFruitType>();
        public Vector2 Spacing;

        private Vector2 _backBlockSize;
        private Vector2 _mainBlockSize;
        /// <summary>
        /// Measured distance between neighbouring cells after centring. Only the y part is used, to
        /// place spawned blocks above the top row.
        /// </summary>
        private Vector2 _blockItv;



        private DfNetData_LevelInfo _levelInfo;

        public int MinDestroyBlockCount { get { return _levelInfo.MinDestroyCount; } }

        #region [HANDLER]

        /// <summary>
        /// Order matters: the level info feeds both steps, and createBlocks reads the background
        /// cell positions.
        /// </summary>
        public void Init()
        {
            _levelInfo = DfNetDataCenter.GetCurrentLevelInfo ();
            createBackgroundBlocks ();
            createBlocks ();
        }
        public void DestroyAll()
        {
            if (null != Setting.BlockBGRoot)
            {
                // Walks the children from last to first so that removal never shifts an index that
                // has not yet been visited.
                for (int i = Setting.BlockBGRoot.childCount - 1; 0 <= i; --i)
                {
                    GameObject.Destroy(Setting.BlockBGRoot.GetChild(i).gameObject);
                }
            }

            if (null != Setting.BlockMainRoot)
            {
                for (int i = Setting.BlockMainRoot.childCount - 1; 0 <= i; --i)
                {
                    GameObject.Destroy(Setting.BlockMainRoot.GetChild(i).gameObject);
                }
            }

        }

        #endregion /*END [HANDLER]*/

        #region [CREATE]

        /// <summary>
        /// Example: Width 3, a cell 1.0 wide and Spacing.x 0.1 give raw x values 0, 1.1 and 2.2.
        /// centerW is 2.2, so subtracting half of it gives -1.1, 0 and 1.1, and then Offset.x is
        /// added. Rows go downward from y = 0 and are shifted up by half of centerH in the same
        /// way.
        /// </summary>
        private void createBackgroundBlocks ()
        {
            _bgBlocks.Clear ();

            _backBlockSize.x = Setting.BlockBGPrefab.GetComponent<SpriteRenderer>().bounds.size.x;
            _backBlockSize.y = Setting.BlockBGPrefab.GetComponent<SpriteRenderer>().bounds.size.y;

            for (int y = 0; y < _levelInfo.Height; ++y)
            {
                for (int x = 0; x < _levelInfo.Width; ++x)
                {
                    int idx = x + y * _levelInfo.Width;
                    GameObject block = Object.Instantiate(Setting.BlockBGPrefab, Setting.BlockBGRoot);
                    block.name = "BG " + idx;
                    block.transform.position = new Vector2(x * (_backBlockSize.x + Spacing.x), -y * (_backBlockSize.y + Spacing.y));
                    block.GetComponent<SpriteRenderer>().sortingOrder = DfBase.BlockBGSortingOrder;
                    _bgBlocks.Add(block);
                }
            }


            float centerW = (_levelInfo.Width - 1) * (_backBlockSize.x + Spacing.x);
            float centerH = (_levelInfo.Height - 1) * (_backBlockSize.y + Spacing.y);
            int maxBlockCount = _bgBlocks.Count;
            for (int i = 0; i < maxBlockCount; ++i)
            {
                Vector3 pos = _bgBlocks[i].transform.position;

                pos.x -= centerW / 2.0f;
                pos.x += _levelInfo.Offset.x;
                pos.y += centerH / 2.0f;
                pos.y += _levelInfo.Offset.y;
                _bgBlocks[i].transform.position = pos;
            }

            // Reads cell 1 and cell Width, so the board needs at least two columns and two rows or
            // the index is out of range.
            _blockItv.x = _bgBlocks[1].transform.position.x - _bgBlocks[0].transform.position.x;
            _blockItv.y = _bgBlocks[0].transform.position.y - _bgBlocks[_levelInfo.Width].transform.position.y;
        }

        /// <summary>
        /// Instantiates a main block under the main root and hands it its data. Used both for the
        /// first fill and for cells that are refilled later.
        /// </summary>
        private DfBlock createBlock(DfBlockData blockData)
        {
            DfBlock ret = Object.Instantiate(Setting.BlockMainPrefab, Setting.BlockMainRoot).GetComponent<DfBlock>();
            ret.Init(blockData);
            return ret;
        }

        private void createBlocks()
        {
            _blocks.Clear ();


            _mainBlockSize.x = Setting.BlockMainPrefab.GetComponent<SpriteRenderer>().bounds.size.x;
            _mainBlockSize.y = Setting.BlockMainPrefab.GetComponent<SpriteRenderer>().bounds.size.y;

            // The type list gets StoneCount stones, then fruit for the remaining cells. When
            // StoneCount is no larger than the cell count, the list length equals the cell count.
            int maxCount = _bgBlocks.Count;
            List<eBlockType> blockTypes = new List<eBlockType>();

            for (int i = 0; i < _levelInfo.StoneCount; ++i)
			    blockTypes.Add(eBlockType.Stone);
            maxCount -= blockTypes.Count;
            for (int i = 0; i < maxCount; ++i)
                blockTypes.Add(eBlockType.Fruit);
            _fruitTypes.Clear ();

            List<eFruitType> fruitTypes = new List<eFruitType> ();
            // Collects every enum value from Blue up to, but not including, the Count sentinel, so
            // the colours must sit between those two in the enum.
            for (eFruitType type = eFruitType.Blue; type != eFruitType.Count; type++)
            {
                fruitTypes.Add(type);
            }

            fruitTypes.Shuffle ();

            // Takes the first UseFruitCount shuffled colours. If more colours are asked for than
            // exist, the method returns here and no main block is created.
            while (_fruitTypes.Count < _levelInfo.UseFruitCount) {
                if (fruitTypes.Count <= 0) {
                    return;
                }

                _fruitTypes.Add (fruitTypes [0]);
                fruitTypes.RemoveAt (0);
            }

            fruitTypes.Clear ();

            // Shuffling the type list scatters the stones at random over the grid, because cells
            // consume the list front to back.
            blockTypes.Shuffle();

            for (int y = 0; y < _levelInfo.Height; ++y)
            {
                for (int x = 0; x < _levelInfo.Width; ++x)
                {
                    int idx = x + y * _levelInfo.Width;
                    DfBlockData blockData = new DfBlockData ();

                    if (0 < blockTypes.Count) {
                        blockData.BlockType = blockTypes[0];

                        switch (blockData.BlockType) {
                        case eBlockType.Fruit:
                            blockData.FruitType = _fruitTypes[Random.Range(0, _fruitTypes.Count)];
                            break;
                        case eBlockType.Stone:
                            blockData.StoneType = eStoneType.Default;
                            break;
                        case eBlockType.Bomb:
                            break;
                        }

                        blockTypes.RemoveAt (0);
                    } else {
                        blockData.BlockType = eBlockType.Fruit;
                        blockData.FruitType = _fruitTypes [Random.Range (0, _fruitTypes.Count)];
                    }

                    blockData.Position = _bgBlocks[idx].transform.position;
                    // Higher rows draw over lower ones. With Height 8, row 0 gets base + 8 and row
                    // 7 gets base + 1.
                    blockData.SortingOrder = DfBase.BlockMainSortingOrder + _levelInfo.Height - y;
                    blockData.Index = idx;

                    DfBlock block = createBlock (blockData);
                    _blocks.Add (block);
                }
            }

            // Regenerates in place with no delay until a valid move exists. The pre-increment
            // allows 100 regenerations before logging and keeping the last board.
            int tryCnt = 0;

            while (!IsValidBlocks ()) {
                if (100 < ++tryCnt) {
                    Debug.LogError ("DfLevel::createBlocks - is not valid blocks!!");
                    break;
                }

                RegenerateBlocks (0.0f);
            }
        }

        /// <summary>
        /// A delay of zero or less regenerates immediately. Otherwise the regenerate popup is shown
        /// and the game time scale is set to 0 until the scheduled callback rebuilds the board and
        /// restores both.
        /// </summary>
        public void RegenerateBlocks(float delay = 2.0f)
        {
            if (delay <= 0.0f) {
                regenerateBlocks ();
                return;
            }

            Scene_MainGame.Setting.Popup_RegenerateBlock.SetActive (true);
            DfScene_MainGame.TimeScale = 0.0f;

            JScheduler.Instance.Schedule (delay, () => { 
                regenerateBlocks (); 

                Scene_MainGame.Setting.Popup_RegenerateBlock.SetActive (false);
                DfScene_MainGame.TimeScale = 1.0f;
            } );
        }

        /// <summary>
        /// Rebuilds the board with a fresh colour subset and a fresh stone layout. Existing DfBlock
        /// objects are re-initialised in place, and only null cells get a new instance.
        /// </summary>
        private void regenerateBlocks(int cnt = 0)
        {
            _fruitTypes.Clear();

            int maxCount = _bgBlocks.Count;
            List<eBlockType> blockTypes = new List<eBlockType>();

            for (int i = 0; i < _levelInfo.StoneCount; ++i)
                blockTypes.Add(eBlockType.Stone);
            maxCount -= blockTypes.Count;
            for (int i = 0; i < maxCount; ++i)
                blockTypes.Add(eBlockType.Fruit);
            _fruitTypes.Clear();

            List<eFruitType> fruitTypes = new List<eFruitType>();
            for (eFruitType type = eFruitType.Blue; type != eFruitType.Count; type++)
            {
                fruitTypes.Add(type);
            }

            fruitTypes.Shuffle();

            while (_fruitTypes.Count < _levelInfo.UseFruitCount)
            {
                if (fruitTypes.Count <= 0)
                {
                    return;
                }

                _fruitTypes.Add(fruitTypes[0]);
                fruitTypes.RemoveAt(0);
            }

            fruitTypes.Clear();

            blockTypes.Shuffle();

            for (int y = 0; y < _levelInfo.Height; ++y)
            {
                for (int x = 0; x < _levelInfo.Width; ++x)
                {
                    int idx = x + y * _levelInfo.Width;
                    DfBlockData blockData = new DfBlockData();

                    if (0 < blockTypes.Count)
                    {
                        blockData.BlockType = blockTypes[0];
                        blockTypes.RemoveAt(0);

                        switch (blockData.BlockType)
                        {
                            case eBlockType.Bomb:
                                break;
                            case eBlockType.Fruit:
                                blockData.FruitType = _fruitTypes[Random.Range(0, _fruitTypes.Count)];
                                break;
                            case eBlockType.Stone:
                                blockData.StoneType = eStoneType.Default;
                                break;
                        }
                    }
                    else
                    {
                        blockData.BlockType = eBlockType.Fruit;
                        blockData.FruitType = _fruitTypes[Random.Range(0, _fruitTypes.Count)];
                    }

                    blockData.Position = _bgBlocks[idx].transform.position;
                    blockData.SortingOrder = DfBase.BlockMainSortingOrder + _levelInfo.Height - y;
                    blockData.Index = idx;

                    // A cell emptied by DestroyBlock that was never refilled has no object to
                    // reuse, so a new one is created for it.
                    if (null == _blocks[idx])
                    {
                        _blocks[idx] = createBlock (blockData);
                    }
                    else
                    {
                        _blocks[idx].Init(blockData);
                    }
                }
            }

            // Each further attempt calls this method again with the tries so far, so retries
            // nest at most about 100 deep.
            if (!IsValidBlocks())
            {
                // The post-increment compares the old count, so up to 101 nested calls run before
                // giving up.
                if (100 < cnt++)
                {
                    Debug.LogError("DfLevel::regenerateBlocks - is not valid blocks!!");
                    return;
                }
                regenerateBlocks(cnt);
            }
        }
        #endregion /*END [CREATE]*/


        #region [MATCH3 RULE]

        /// <summary>
        /// Bombs gather their area through FindBombBlocks. Other blocks gather their connected
        /// same-type group, which is empty when no neighbour matches. A tap succeeds only when the
        /// gathered count reaches MinDestroyCount.
        /// </summary>
        public void DestroyBlock(DfBlock block)
        {
            List<DfBlock> tryDestroyBlocks = new List<DfBlock>();

            if (block.IsBombBlock) {
                FindBombBlocks (block, tryDestroyBlocks);
            } else {
                FindNeighborBlocks (block, tryDestroyBlocks);
            }

            int cnt = tryDestroyBlocks.Count;
            int getScore = 0;
            if (_levelInfo.MinDestroyCount <= cnt)
            {
                for (int i = 0; i < cnt; ++i)
                {
                    DfBlock tryDestroyBlock = tryDestroyBlocks[i];

                    // Empties the grid slot at the block's Index before it is destroyed. Index
                    // must therefore match the block's slot, and applyGravity later sees these
                    // nulls as gaps.
                    _blocks[tryDestroyBlock.Index] = null;

                    // DestroyBlock reports whether this block earns points, so only scoring blocks
                    // add DestroyScore.
                    bool isFruitScore = tryDestroyBlock.DestroyBlock();
                    if(isFruitScore) {
                        getScore += _levelInfo.DestroyScore;
                    }
                }
                DfScene_MainGame.NStageInfo stageInfo = Scene_MainGame.StageInfo;
                // PrevScore keeps the total from before this tap. Example: 4 scoring blocks at
                // DestroyScore 10 with ScoreRate 1.5 add (int)(40 * 1.5) = 60.
                stageInfo.PrevScore = stageInfo.Score;
                stageInfo.Score += (int)(getScore * Scene_MainGame.StageInfo.ScoreRate);

                JEventHandler.ExecuteEvent("OnUpdateScore");

                if (block.BlockType == eBlockType.Bomb) {
                    JSoundManager.Instance.PlayEffectSync ("Bomb");
                } else {
                    JSoundManager.Instance.PlayEffectSync ("DestroyBlock");
                }

                // Combo text appears only when AddCombo returns more than 1, from the second
                // successful tap in a row onward.
                if(1 < Scene_MainGame.AddCombo()) {
                    showComboText(block.transform.position);
                }

                // Gravity waits 0.1 s after the destroy calls. If the refilled board has no move,
                // a regenerate with a 2 s popup is scheduled 1 s later.
                JScheduler.Instance.Schedule (0.1f, () => {
                    applyGravity();

                    if (!IsValidBlocks()) {
                        JScheduler.Instance.Schedule(1.0f, ()=> RegenerateBlocks(2.0f));
                    }
                });

            }
            else
            {
                // A group that is too small breaks the combo and only plays the wrong-tap
                // feedback, leaving the board unchanged.
                Scene_MainGame.ResetCombo();
                block.Setting.Animator.SetTrigger("Wrong");

                JSoundManager.Instance.PlayEffectSync ("WrongBlock");
            }
        }

        /// <summary>
        /// Runs two passes per column. The first compacts surviving blocks toward the bottom row.
        /// The second fills the cells left empty at the top with new blocks, which start above the
        /// board and fall into place.
        /// </summary>
        private void applyGravity()
        {
            //아래로 서있는 칸 Find
            for (int i = 0; i < _levelInfo.Width; ++i) {
                // Rows are visited from the bottom up, so cells below the current block are
                // already compacted when it is moved.
                for (int h = (_levelInfo.Height - 1); 0 <= h; --h) {
                    int idx = i + h * _levelInfo.Width;
                    if (null != _blocks [idx]) {
                        //칸 체크
                        int find = -1;
                        // Keeps the largest empty row at or below h, which is the lowest gap.
                        // Example: rows 0 to 3 hold block, empty, block, empty. Row 2 moves to 3,
                        // then row 0 finds row 1 and the now-empty row 2 and moves to 2.
                        for (int s = h; s < _levelInfo.Height; ++s) {
                            int findIdx = i + s * _levelInfo.Width;
                            if (null == _blocks [findIdx]) {
                                find = s;
                            }
                        }

                        if (-1 != find && null != _blocks[idx]) {
                            int plus = find - h;
                            int setIndex = idx + plus * _levelInfo.Width;

                            var block = _blocks [idx];

                            // The block's Index is updated along with its slot, so later lookups
                            // by Index, such as in DestroyBlock, hit the right cell.
                            _blocks [setIndex] = block;
                            _blocks [setIndex].Index = setIndex;

                            _blocks [idx] = null;

                            // Only Y is tweened, because gravity never changes a block's column.
                            // The Falling trigger fires when the block lands.
                            block.transform.DOMoveY (_bgBlocks[setIndex].transform.position.y, 0.35f).SetEase (Ease.InQuad).onComplete+= () => {
                                block.Setting.Animator.SetTrigger("Falling");
                            };
                        }
                    }
                }
            }

            //Find and Spawn
            for (int i = 0; i < _levelInfo.Width; ++i) {
                // After compaction, every empty cell in a column sits in its top rows, so this
                // count is also the number of blocks to spawn.
                int blankCnt = 0;

                for (int h = 0; h < _levelInfo.Height; ++h) {
                    int idx = i + h * _levelInfo.Width;
                    if (null == _blocks [idx]) {
                        blankCnt++;
                    }
                }

                if (0 < blankCnt) {
                    for (int h = 0; h < _levelInfo.Height; ++h) {
                        int idx = i + h * _levelInfo.Width;

                        if (null != _blocks [idx]) {
                            // Survivors in a column that has gaps get the sorting order of their
                            // new row. Columns without gaps are skipped, and their blocks keep
                            // their order.
                            _blocks [idx].SpriteRenderer.sortingOrder = DfBase.BlockMainSortingOrder + _levelInfo.Height - h;
                        } else {
                            //pos
                            Vector3 pos = _bgBlocks [idx].transform.position;
                            // Spawns stack above the top row in the same order as their targets.
                            // Example: 2 gaps with a cell interval of 1.1 put row 0 at top + 2.75
                            // and row 1 at top + 1.65.
                            pos.y = _bgBlocks [0].transform.position.y + _blockItv.y * blankCnt + _blockItv.y * 0.5f;

                            blankCnt--;
                            DfBlockData blockData = new DfBlockData ();
                            blockData.BlockType = eBlockType.Fruit;
                            blockData.FruitType = eFruitType.None;
                            blockData.StoneType = eStoneType.None;

                            // Random.Range with ints returns 0 to 99, so a StoneSpawnRate of 25
                            // makes a stone in 25 of 100 draws. No stones spawn when the level has
                            // none.
                            if (0 < _levelInfo.StoneCount && Random.Range(0, 100) < _levelInfo.StoneSpawnRate) {
                                blockData.BlockType = eBlockType.Stone;
                                blockData.StoneType = eStoneType.Default;
                            } else {
                                blockData.FruitType = _fruitTypes [Random.Range (0, _fruitTypes.Count)];
                            }
                            blockData.Position = pos;
                            blockData.SortingOrder = DfBase.BlockMainSortingOrder + _levelInfo.Height - h;
                            blockData.Index = idx;

                            var block = createBlock (blockData);

                            block.transform.DOMoveY (_bgBlocks [idx].transform.position.y, 0.35f).SetEase (Ease.InQuad).onComplete+= () => {
                                block.Setting.Animator.SetTrigger("Falling");
                            };
                            _blocks[idx] = block;
                        }
                    }
                }

            }
        }
            
        /// <summary>
        /// The tapped bomb is always part of the result. A Shape bomb also takes every block of its
        /// fruit type anywhere on the board, a Horizontal bomb its row and a Vertical bomb its column.
        /// </summary>
        public void FindBombBlocks(DfBlock block, List<DfBlock> findBlocks)
        {
            if (!findBlocks.Contains (block)) {
                findBlocks.Add (block);
            }

            // Any bomb type not listed leaves only the tapped bomb in the list.
            switch (block.BombType) {
            case eBombType.Shape:
                {
                    // The colour comes from the bomb's FruitType, which ChangeBlockTypeToBomb
                    // sets.
                    eFruitType destroyType = block.FruitType;
                    for(int i = 0; i < _blocks.Count; ++i) {
                        DfBlock curBlock = _blocks [i];
                        if(null == curBlock) continue;
                        if(curBlock.IsSameFruitType(destroyType) && !findBlocks.Contains(curBlock)) {
                            findBlocks.Add (curBlock);
                        }
                    }
                }
                break;
            case eBombType.Horizontal:
                FindHorizontalBlocks (block, findBlocks);
                break;
            case eBombType.Vertical:
                FindVerticalBlocks (block, findBlocks);
                break;
            }
        }

        /// <summary>
        /// Like the Shape bomb, but it matches cells through DfBlock.IsSameBlockType rather than by
        /// fruit colour, and it passes every cell to that check, including empty ones.
        /// </summary>
        public void FindShapeBlocks(DfBlock block, List<DfBlock> findBlocks)
        {
            if (!findBlocks.Contains (block)) {
                findBlocks.Add (block);
            }

            for (int i = 0; i < _blocks.Count; ++i) {
                DfBlock curBlock = _blocks [i];
                if (DfBlock.IsSameBlockType (block, curBlock) && !findBlocks.Contains(curBlock)) {
                    findBlocks.Add(curBlock);
                }
            }
        }

        public void FindHorizontalBlocks(DfBlock block, List<DfBlock> findBlocks)
        {
            if (!findBlocks.Contains (block)) {
                findBlocks.Add (block);
            }


            // Example: Width 7 and Index 17 give column 3, so the row spans indices 14 to 20.
            int startX = block.Index % _levelInfo.Width;
            int beginIndex = block.Index - startX;
            int maxIdx = beginIndex + _levelInfo.Width;
            for (int i = beginIndex; i < maxIdx; ++i) {
                DfBlock curBlock = _blocks [i];
                if (null == curBlock) continue;
                if (!findBlocks.Contains (curBlock)) {
                    findBlocks.Add (curBlock);
                }
            }
        }

        public void FindVerticalBlocks(DfBlock block, List<DfBlock> findBlocks)
        {
            if (!findBlocks.Contains (block)) {
                findBlocks.Add (block);
            }


            int startX = block.Index % _levelInfo.Width;
            // Steps down the column by Width. Index 17 with Width 7 visits 3, 10, 17, 24 and so on
            // until the end of the grid.
            for (int i = startX; i < _blocks.Count; i += _levelInfo.Width) {
                DfBlock curBlock = _blocks [i];
                if (null == curBlock) continue;
                if (!findBlocks.Contains (curBlock)) {
                    findBlocks.Add (curBlock);
                }
            }
        }

        /// <summary>
        /// A recursive flood fill over the four orthogonal neighbours. The block is added only if
        /// at least one neighbour matches its type, so an isolated block leaves the list unchanged.
        /// </summary>
        public void FindNeighborBlocks(DfBlock block, List<DfBlock> findBlocks)
        {
            int idx = block.Index;

            // Each edge test comes before its && so that the neighbour index is read only when it
            // lies on the board: column greater than 0 for left, row greater than 0 for up, and so
            // on.
            bool[] isNeighbors = new bool[4]{
                0 < idx % _levelInfo.Width && DfBlock.IsSameBlockType (_blocks [idx - 1], block),//Left
                0 <= idx - _levelInfo.Width && DfBlock.IsSameBlockType (_blocks [idx - _levelInfo.Width], block),//Up
                (idx % _levelInfo.Width) < (_levelInfo.Width - 1) && DfBlock.IsSameBlockType (_blocks [idx + 1], block),//Right
                (idx + _levelInfo.Width) < (_levelInfo.Width * _levelInfo.Height) && DfBlock.IsSameBlockType (_blocks [idx + _levelInfo.Width], block),//Down
            };

            bool isValidTry = false;
            for (int i = 0; i < 4; ++i) {
                if (isNeighbors [i]) {
                    isValidTry = true;
                    break;
                }
            }

            if (!isValidTry)
                return;

            // Adding the block before recursing stops neighbours from walking back into it.
            // Recursion depth can reach the size of the group.
            if (!findBlocks.Contains (block))
                findBlocks.Add (block);


            if (isNeighbors [0] && !findBlocks.Contains (_blocks [idx - 1]))
                FindNeighborBlocks (_blocks [idx - 1], findBlocks);
            if (isNeighbors [1] && !findBlocks.Contains (_blocks [idx - _levelInfo.Width]))
                FindNeighborBlocks (_blocks [idx - _levelInfo.Width], findBlocks);
            if (isNeighbors [2] && !findBlocks.Contains (_blocks [idx + 1]))
                FindNeighborBlocks (_blocks [idx + 1], findBlocks);
            if (isNeighbors [3] && !findBlocks.Contains (_blocks [idx + _levelInfo.Width]))
                FindNeighborBlocks (_blocks [idx + _levelInfo.Width], findBlocks);
        }

        /// <summary>
        /// Does nothing while a hint is shown. Otherwise it tries shuffled blocks until a fruit
        /// group reaches MinDestroyCount and plays the Hint animation on that group.
        /// </summary>
        public void ShowHintBlock()
        {
            if (_showHint)
            {
                return;
            }
            int loopCnt = 0;
            bool isFind = false;

            List<DfBlock> retryBlocks = new List<DfBlock>();
            foreach (DfBlock block in _blocks) {
                retryBlocks.Add (block);
            }
            retryBlocks.Shuffle ();
            while (true) {
                _hintBlocks.Clear ();

                if (retryBlocks.Count <= 0)
                    break;
                              
                var block = retryBlocks[0];
                retryBlocks.RemoveAt(0);
               


                if (null == block)
                    continue;

                // The post-increment lets up to 101 non-null blocks be tried.
                if (100 < loopCnt++)
                    break;

                if (block.IsFruitBlock)
                    FindNeighborBlocks(block, _hintBlocks);


                // When the search ends without a find, _hintBlocks is empty, because each pass
                // clears it before the exit checks. _showHint then stays false, so the next call
                // searches again.
                if (_levelInfo.MinDestroyCount <= _hintBlocks.Count) {
                    isFind = true;
                    break;
                }
            }

            if (isFind) {
                for (int i = 0; i < _hintBlocks.Count; ++i) {
                    _hintBlocks [i].Setting.Animator.SetTrigger ("Hint");
                }
                _showHint = true;
            } 
        }

        /// <summary>
        /// Only fruit blocks start a search, in grid order. The first group that reaches
        /// MinDestroyCount returns true. A board with no such group, including an empty one,
        /// returns false.
        /// </summary>
        public bool IsValidBlocks()
        {
            List<DfBlock> hintBlocks = new List<DfBlock>();
            int maxBlockCount = _blocks.Count;

            for(int i = 0; i < maxBlockCount; ++i) {
                var block = _blocks[i];
                if(null == block) continue;
                if (!block.IsFruitBlock)
                    continue;

                FindNeighborBlocks(block, hintBlocks);

                if (_levelInfo.MinDestroyCount <= hintBlocks.Count) {
                    return true;
                }
                // The list is cleared between starting blocks so that each group is counted on its
                // own.
                hintBlocks.Clear ();
            }

            return false;
        }

        /// <summary>
        /// Clears the hint only if one is shown, sending the Reset trigger to each hinted block and
        /// allowing a new hint.
        /// </summary>
        public void ResetHintBlock()
        {
            if (!_showHint)
            {
                return;
            }

            _showHint = false;
            int maxBlockCount = _hintBlocks.Count;
            for (int i = 0; i < maxBlockCount; ++i)
            {
                _hintBlocks[i].Setting.Animator.SetTrigger("Reset");
            }

            _hintBlocks.Clear();
        }
        #endregion /*END [MATCH3 RULE]*/

        /// <summary>
        /// Converts a block in place without moving it in the grid. A null block is ignored.
        /// </summary>
        public void ChangeBlockTypeToBomb(DfBlock block, eBombType bombType)
        {
            if (null == block) {
                return;
            }

            block.BlockType = eBlockType.Bomb;
            // The bomb gets a random colour from the board's set, which is the colour a Shape bomb
            // later clears.
            block.FruitType = _fruitTypes [Random.Range (0, _fruitTypes.Count)];
            block.StoneType = eStoneType.None;
            block.BombType = bombType;
            // The sprite array is indexed by the bomb type's integer value, so its order must
            // follow the enum.
            block.SpriteRenderer.sprite = Resources.BombSpirtes [(int)bombType];
            block.Setting.Animator.SetTrigger ("Bomb");
        }

        /// <summary>
        /// Samples random cells until a non-null one is found. At most 101 draws are made, so null
        /// can still be returned when the board is mostly empty.
        /// </summary>
        public DfBlock FindRandomBlock()
        {
            DfBlock ret = null;
            int cnt = 0;
            while(null == ret) {
                if (100 < cnt++)
                    break;

                ret = _blocks [Random.Range (0, _blocks.Count)];
            }
            return ret;
        }

        #region [MISC]

        private void showComboText(Vector2 pos)
        {
            
            var postCanvasRect = JWindowManager.Instance.PostCanvas.GetComponent<RectTransform> ();
            var comboGo = Instantiate(Scene_MainGame.Setting.ComboPrefab, Scene_MainGame.Setting.ComboRoot, false);
            var text = comboGo.GetComponent<Text> ();

            text.text = string.Format ("{0} 콤보", Scene_MainGame.GetCombo ());

            // The viewport point runs from 0 to 1 on each axis and is turned into an offset from
            // the canvas centre. Example: viewport (0.5, 0.75) on a 1080 × 1920 canvas gives (0,
            // 480).
            var vp = Camera.WorldToViewportPoint (pos);
            Vector2 localPos = new Vector2 (vp.x * postCanvasRect.sizeDelta.x - postCanvasRect.sizeDelta.x * 0.5f, vp.y * postCanvasRect.sizeDelta.y - postCanvasRect.sizeDelta.y * 0.5f);

            comboGo.GetComponent<RectTransform> ().anchoredPosition = localPos;

            float yMove = comboGo.transform.position.y + 0.2f;

            // Both tweens are joined, so the sequence lasts as long as the 1 s fade. The text
            // rises 0.2 world units in the first 0.5 s, and the object is destroyed when the
            // sequence completes.
            DOTween.Sequence().Join(comboGo.transform.DOMoveY(yMove, 0.5f)).Join (text.DOFade(0.0f, 1.0f).SetEase(Ease.InQuad)).onComplete = () => {
                Destroy(comboGo);
            };
        }
        #endregion /*END [MISC]*/
    }

}
