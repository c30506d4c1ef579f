/*
 * Tracks running timed effects. An "OnActiveAbnormal" event either adds a new effect or restacks
 * the live one of the same type. Update counts each effect down by the game's scaled delta time,
 * and on expiry undoes its change to the score rate or the timer speed. Expired entries go into a
 * second set and leave the active set on the following Update, because a HashSet can't be changed
 * while it is being enumerated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensator.GalriRio
{
    public class DfAbnormalManager : DfBaseObject
    {
        public static DfAbnormalManager Instance;

        public HashSet<DfAbnormal> _activeAbnormals = new HashSet<DfAbnormal>();
        public HashSet<DfAbnormal> _removeAbnormals = new HashSet<DfAbnormal>();

        public void Awake()
        {
            // Only the first manager to wake becomes Instance.
            if (null == DfAbnormalManager.Instance)
            {
                DfAbnormalManager.Instance = this;
            }
        }

        public void OnEnable()
        {
            JEventHandler.RegisterEvent<DfAbnormal>("OnActiveAbnormal", this.OnActiveAbnormal);
        }

        public void OnDisable()
        {
            JEventHandler.UnregisterEvent<DfAbnormal>("OnActiveAbnormal", this.OnActiveAbnormal);
        }

        public void Update()
        {
            var deltaTime = DfScene_MainGame.DeltaTime;
            // Sweeps out the entries that expired on the previous Update before counting down, so
            // an expired effect stays in the active set for one frame.
            foreach (var abnormal in this._removeAbnormals)
                this._activeAbnormals.Remove(abnormal);

            this._removeAbnormals.Clear();

            foreach (var abnormal in this._activeAbnormals)
            {
                abnormal.Duration -= deltaTime;
                if (abnormal.Duration <= 0.0f)
                {
                    // The change is reverted once, at expiry; the entry is only marked here
                    // because the set is being enumerated.
                    this.applyAbnormal(false, abnormal);
                    this._removeAbnormals.Add(abnormal);
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns true when at least one entry matches, and the list is new on every call, so it
        /// is empty on false; expired entries not yet swept are included.
        /// </summary>
        public bool FindAbnormals(out List<DfAbnormal> abnormals, eAbnormalType abnormalType)
        {
            abnormals = new List<DfAbnormal>();

            foreach (var abnormal in this._activeAbnormals)
            {
                if (abnormal.abnormalType == abnormalType)
                    abnormals.Add(abnormal);
            }

            return 0 < abnormals.Count;
        }

        /// <summary>
        /// At most one live entry per type is kept, so a second event of a type merges into it and
        /// the incoming object is never added.
        /// </summary>
        public void OnActiveAbnormal(DfAbnormal abnormal)
        {
            DfAbnormal activeAbnormal = null;
            // An expired entry still waiting for its deferred removal is not merged into.
            foreach (var check in this._activeAbnormals)
            {
                if (check.abnormalType == abnormal.abnormalType && !this._removeAbnormals.Contains(check))
                {
                    activeAbnormal = check;
                    break;
                }
            }

            // A reference check: the active power-up's character object is already destroyed,
            // and a destroyed object would compare equal to null.
            if (activeAbnormal is null)
            {
                this._activeAbnormals.Add(abnormal);

                activeAbnormal = abnormal;
            }
            else
            {
                // The old effect is reverted before the stack changes and reapplied below, so
                // Score is recomputed from the new count: with Param[0] 2 and the stack going from
                // 1 to 2, ScoreRate goes from 2 to 4.
                this.applyAbnormal(false, activeAbnormal);

                activeAbnormal.CurrentStackCount = Mathf.Min(activeAbnormal.CurrentStackCount + 1, activeAbnormal.MaxStackCount);
                // Duration takes the longer value rather than adding, so 3 seconds left plus a new
                // 5 gives 5.
                activeAbnormal.Duration          = Mathf.Max(activeAbnormal.Duration, abnormal.Duration);
            }
            

            this.applyAbnormal(true, activeAbnormal);
        }

        private void applyAbnormal(bool active, DfAbnormal abnormal)
        {
            switch (abnormal.abnormalType)
            {
                case eAbnormalType.Score:
                    Scene_MainGame.StageInfo.ScoreRate = active ? abnormal.Param[0] * abnormal.CurrentStackCount : 1.0f;
                    break;

                case eAbnormalType.Timer:
                    // Timer ignores stacks: while active the timer's time scale is 0, and expiry
                    // sets it back to 1.
                    DfScene_MainGame.TimerTimeScale = active ? 0.0f : 1.0f;
                    break;

                // Bomb acts only on activation, turning one random block into the bomb type in
                // Param[0]; each restack converts another block, and expiry changes nothing back.
                case eAbnormalType.Bomb:
                    if (active)
                    {
                        var block = Scene_MainGame.Level.FindRandomBlock();
                        Scene_MainGame.Level.ChangeBlockTypeToBomb(block, (eBombType)abnormal.Param[0]);
                    }

                    break;
            }
        }
    }
}
