/*
 * Pools effect objects by prefab name. Add hands out an idle pooled instance or instantiates the
 * prefab, Remove deactivates an effect and returns it to its pool, and DestroyAll tells every
 * effect handed out since the last call to destroy itself. Update publishes the scaled frame time
 * in the static DeltaTime that effects use for their lifetimes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensator.GalriRio
{
    public class DfEffectManager : DfBaseObject
    {
        public static DfEffectManager Instance;

        public static float DeltaTime = 0;
        /// <summary>
        /// Global multiplier for effect playback: at 0, effect timers stop and newly played effects
        /// run at zero speed.
        /// </summary>
        public static float TimeScale = 1.0f;

        [Serializable]
        public class NObjectRoot
        {
            /// <summary>
            /// One slot per fruit type, indexed by the eFruitType value.
            /// </summary>
            public Transform[] DestroyRoots = new Transform[(int)eFruitType.Count];
        }

        [Serializable]
        public class NPrefabs
        {
            public GameObject   StarGoal;

            public GameObject[] DestroyBlocks = new GameObject[(int)eFruitType.Count];
        }

        [Serializable]
        public class NSoundPrefabs
        {
            public GameObject CountDown;
            public GameObject Start;
        }

        public NObjectRoot       ObjectRoot  = new NObjectRoot();
        public NPrefabs          Prefabs     = new NPrefabs();
        public NSoundPrefabs     SoundPrefabs = new NSoundPrefabs();

        protected Dictionary<string, List<DfEffectBase>> _activeEffects = new Dictionary<string, List<DfEffectBase>>();
        protected Dictionary<string, List<DfEffectBase>> _effect_pools  = new Dictionary<string, List<DfEffectBase>>();

        private void Awake()
        {
            Instance = this;
        }

        public void Update()
        {
            DeltaTime = Time.deltaTime * TimeScale;
        }

        public T Add<T>(GameObject prefab, Transform parent = null) where T : DfEffectBase
        {
            T effect = null;

            if(null == parent)
                parent = this.transform;

            // Pools are keyed by prefab.name, and each new instance is renamed to it so that
            // Remove can find the pool from effect.name.
            if(this._effect_pools.TryGetValue(prefab.name, out List<DfEffectBase> pool))
            {
                if(0 < pool.Count)
                {
                    effect = (T)pool[0];
                    effect.transform.SetParent(parent);
                    // Activating the reused object runs its OnEnable, which resets and replays it.
                    effect.gameObject.SetActive(true);
                    pool.RemoveAt(index: 0);
                }
                else
                {
                    effect      = MonoBehaviour.Instantiate(prefab, parent: parent).GetComponentInChildren<T>();
                    effect.name = prefab.name;
                }
            }
            else
            {
                // The first request for a prefab creates its empty pool; the instance joins it
                // only when Remove is called.
                pool        = new List<DfEffectBase>();
                effect      = MonoBehaviour.Instantiate(prefab, parent: parent).GetComponentInChildren<T>();
                effect.name = prefab.name;

                this._effect_pools.Add(prefab.name, pool);
            }

            // Active list feeds DestroyAll; entries are never removed on Remove, only when
            // DestroyAll clears the table, so a reused effect is listed once.
            if(!this._activeEffects.TryGetValue(prefab.name, out List<DfEffectBase> activePool))
                this._activeEffects.Add(prefab.name, activePool = new List<DfEffectBase>());

            if(!activePool.Contains(effect))
                activePool.Add(effect);

            return effect;
        }

        /// <summary>
        /// Returns false and leaves the object active when its name has no pool, as with an effect
        /// not made through Add or renamed afterwards.
        /// </summary>
        public bool Remove<T>(T effect) where T : DfEffectBase
        {
            if(this._effect_pools.TryGetValue(effect.name, out List<DfEffectBase> pool))
            {
                effect.gameObject.SetActive(false);
                pool.Add(effect);

                // Only effects with ResetParent are moved back under the manager; others stay
                // under their last parent while pooled.
                if(effect.ResetParent && this.transform != effect.transform.parent)
                    effect.transform.SetParent(this.transform);

                return true;
            }

            return false;
        }

        /// <summary>
        /// With immediate false, each effect waits for its particles before pooling. The table is
        /// cleared either way, so effects still fading out are no longer tracked here.
        /// </summary>
        public void DestroyAll(bool immediate = false)
        {
            foreach(var pair in this._activeEffects)
            {
                foreach(var effect in pair.Value)
                {
                    // A destroyed Unity object compares equal to null and is skipped.
                    if(null != effect)
                        effect.Destroy(immediate);
                }
            }

            this._activeEffects.Clear();
        }
    }
}
