/*
 * Base behaviour for a pooled visual effect. On wake it gathers the particle systems, animators,
 * mesh renderers, trails and lights under it and records the authored particle and animator
 * speeds. Play, Pause, Continue and Stop then switch all of these together, scaling speeds by the
 * effect manager's TimeScale. Each enable resets the lifetime timer and plays; Update advances
 * that timer with the manager's scaled delta time and calls Destroy once Duration is passed,
 * unless Duration is zero or less, which makes the effect loop. Destroy stops emission, then
 * returns the object to the manager's pool either at once or after polling each second until no
 * particles remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zensator.GalriRio
{
    public class DfEffectBase : DfBaseObject
    {
        /// <summary>
        /// Seconds since the last enable, reset by Init and compared with Duration in Update.
        /// </summary>
        protected      float                         _delay;
        public         bool                          ResetParent;
        public         float                         Duration;
        protected      Vector3                       _originScale;
        protected      JScheduledEvent               _updateLifeTimeSE;
        protected      bool                          _pause;
        protected      ParticleSystem[]              _particle_systems;
        /// <summary>
        /// Culling mode of each particle system as authored, captured before Stop switches them to
        /// AlwaysSimulate.
        /// </summary>
        protected      ParticleSystemCullingMode[]   _cull_modes;
        /// <summary>
        /// Authored simulation speed per particle system; Play and OnChangeTimeScale multiply this
        /// saved value by the time scale, so repeated scale changes don't compound.
        /// </summary>
        protected      float[]                       _origin_ps_simulate_speed;
        protected      MeshRenderer[]                _mesh_renderers;
        protected      TrailRenderer[]               _trail_renderers;
        protected      Light[]                       _lights;
        protected      Animator[]                    _animators;
        /// <summary>
        /// Authored animator speeds, used the same way by Play and Continue.
        /// </summary>
        protected      float[]                       _origin_anim_speeds;
        /// <summary>
        /// Set by Destroy and cleared on enable, so Destroy acts once per activation.
        /// </summary>
        protected      bool                          _destroy;
        protected      Coroutine                     _destroy_coroutine;
        protected      static Dictionary<string, float> _overlap_shake = new Dictionary<string, float>();
        protected      static readonly float           _check_time     = 0.2f;

        /// <summary>
        /// With Duration at 0 or below, Update never ends the effect, and only an explicit Destroy
        /// removes it.
        /// </summary>
        public bool IsLoop => this.Duration <= 0.0f;

        public virtual void Awake()
        {
            // Gathering runs only while the array is still null.
            if(null == this._particle_systems)
            {
                this._particle_systems = this.GetComponentsInChildren<ParticleSystem>();

                if(null != this._particle_systems)
                {
                    this._cull_modes = new ParticleSystemCullingMode[this._particle_systems.Length];

                    for(int i = 0; i < this._particle_systems.Length; i++)
                        this._cull_modes[i] = this._particle_systems[i].main.cullingMode;

                    int ps_count = this._particle_systems.Length;
                    // With no particle systems the speed array stays null and the loop below does
                    // not run.
                    if(0 < ps_count)
                        this._origin_ps_simulate_speed = new float[ps_count];

                    for(int i = 0; i < ps_count; i++)
                    {
                        ParticleSystem ps = this._particle_systems[i];
                        if(null == ps)
                            continue;

                        var main                          = ps.main;
                        this._origin_ps_simulate_speed[i] = main.simulationSpeed;
                        main.cullingMode                  = this._cull_modes[i];
                        // Each system is rewound to time 0 and started as soon as it is found.
                        ps.time                           = 0.0f;

                        ps.Play();
                    }
                }
            }

			this._animators     = this.GetComponentsInChildren<Animator>();
            // An empty result is stored as null, so the speed array is built only when animators
            // exist.
            if(this._animators.Count() == 0)
                this._animators = null;
            if(null != this._animators)
                this._origin_anim_speeds = this._animators.Select(a => a.speed).ToArray();

            this._trail_renderers        = this.GetComponentsInChildren<TrailRenderer>();
            this._mesh_renderers         = this.GetComponentsInChildren<MeshRenderer>();
            this._lights                 = this.GetComponentsInChildren<Light>();
            this._originScale            = this.transform.localScale;
        }

        public virtual void Init()
        {
            this._delay = 0.0f;
        }

        /// <summary>
        /// Runs on each activation, including reuse from the pool: the timer resets, the destroyed
        /// flag clears and everything plays again. Time scale events are received only while the
        /// effect is enabled.
        /// </summary>
        public virtual void OnEnable()
        {
            Init();

            this._destroy = false;
            this.Play();

            JEventHandler.RegisterEvent<float>("OnChangeTimeScale", this.OnChangeTimeScale);
        }

        public virtual void OnDisable()
        {
            JEventHandler.UnregisterEvent<float>("OnChangeTimeScale", this.OnChangeTimeScale);

            // Disabling, which Remove does when pooling, also cancels a pending destroy wait.
            this.StopAllCoroutines();

            if(null != this._destroy_coroutine)
                this._destroy_coroutine = null;
        }

        public virtual void OnDestroy()
        {
            
        }

        public virtual void Destroy(bool immediate = false)
        {
            // Repeated calls before the next enable are ignored.
            if(this._destroy)
                return;

            this._destroy = true;

            this.Finish();

            // Immediate removal pools the object at once, cutting off particles still in flight;
            // otherwise the coroutine waits them out.
            if(immediate)
            {
                DfEffectManager.Instance.Remove(this);
            }
            else
            {
                // Any earlier wait is stopped, so only one destroy coroutine runs.
                if(null != this._destroy_coroutine)
                    this.StopCoroutine(this._destroy_coroutine);

                this._destroy_coroutine = this.StartCoroutine(this.coroutine_destroy());
            }
        }

        /// <summary>
        /// Polls once per second of scaled time, because WaitForSeconds follows Time.timeScale,
        /// until no system has live particles; with no particle systems it removes at once.
        /// </summary>
        protected virtual IEnumerator coroutine_destroy()
        {
            if(null != this._particle_systems)
            {
                while(true)
                {
                    bool alive = false;
                    foreach(var ps in this._particle_systems)
                    {
                        if(null != ps && 0 < ps.particleCount)
                        {
                            alive = true;
                            break;
                        }
                    }

                    if(!alive)
                        break;

                    yield return new WaitForSeconds(1.0f);
                }
            }

            this._destroy_coroutine = null;

            DfEffectManager.Instance.Remove(this);
            yield break;
        }

        public virtual void Update()
        {
            if(this.IsLoop)
                return;

            // Example: with Duration 2 and a manager delta of 0.016 each frame, the sum first
            // passes 2 after about 126 frames; with TimeScale 0 the timer stands still.
            this._delay += DfEffectManager.DeltaTime;
            if(this.Duration < this._delay)
            {
                this.Destroy();
                return;
            }
        }

        /// <summary>
        /// Only particle speeds follow this event; animators keep their speed until the next Play
        /// or Continue.
        /// </summary>
        public virtual void OnChangeTimeScale(float time_scale)
        {
            if(null == this._particle_systems)
                return;

            for(int i = 0; i < this._particle_systems.Length; ++i)
            {
                var ps = this._particle_systems[i];
                if(null != ps)
                {
                    var main           = ps.main;
                    // Keeps the speed saved in Awake relative to the new scale, as Play does.
                    main.simulationSpeed = this._origin_ps_simulate_speed[i] * time_scale;
                }
            }
        }

        /// <summary>
        /// Restarts the systems that Stop halted and turns the renderers, lights and trail emission
        /// back on.
        /// </summary>
        public virtual void Play()
        {
            this._pause = false;

            if(null != this._particle_systems)
            {
                for(int i = 0, count = this._particle_systems.Length; i < count; ++i)
                {
                    var ps     = this._particle_systems[i];
                    var psMain = ps.main;
                    psMain.simulationSpeed = this._origin_ps_simulate_speed[i] * DfEffectManager.TimeScale;
                    ps.Play();
                }
            }

            if(null != this._animators)
            {
                for(int i = 0, count = this._animators.Length; i < count; ++i)
                    this._animators[i].speed = this._origin_anim_speeds[i] * DfEffectManager.TimeScale;
            }

            if(null != this._mesh_renderers)
            {
                for(int i = 0, count = this._mesh_renderers.Length; i < count; ++i)
                    this._mesh_renderers[i].enabled = true;
            }

            if(null != this._lights)
            {
                for(int i = 0, count = this._lights.Length; i < count; ++i)
                    this._lights[i].enabled = true;
            }

            if(null != this._trail_renderers)
            {
                for(int i = 0, count = this._trail_renderers.Length; i < count; ++i)
                    this._trail_renderers[i].emitting = true;
            }
        }

        /// <summary>
        /// Freezes particles and animators in place but leaves renderers and lights on, so the
        /// effect stays visible while frozen; Continue undoes only this.
        /// </summary>
        public virtual void Pause()
        {
            this._pause = true;

            if(null != this._particle_systems)
            {
                for(int i = 0, count = this._particle_systems.Length; i < count; ++i)
                {
                    if(null != this._particle_systems[i])
                        this._particle_systems[i].Pause(true);
                }
            }

            if(null != this._animators)
            {
                for(int i = 0, count = this._animators.Length; i < count; ++i)
                    this._animators[i].speed = 0.0f;
            }
        }

        public virtual void Continue()
        {
            // Resume restores authored speeds scaled by TimeScale, as Play does.
            this._pause = false;

            if(null != this._particle_systems)
            {
                for(int i = 0, count = this._particle_systems.Length; i < count; ++i)
                {
                    // Play(true) also resumes child systems, matching Pause(true).
                    if(null != this._particle_systems[i])
                        this._particle_systems[i].Play(true);
                }
            }

            if(null != this._animators)
            {
                for(int i = 0, count = this._animators.Length; i < count; ++i)
                    this._animators[i].speed = this._origin_anim_speeds[i] * DfEffectManager.TimeScale;
            }
        }

        /// <summary>
        /// Stop ends emission but lets live particles finish. Setting culling to AlwaysSimulate
        /// keeps them simulating off screen, so the particle count can reach zero during the
        /// destroy wait.
        /// </summary>
        public virtual void Stop()
        {
            this._pause = true;

            if(null != this._updateLifeTimeSE)
                this._updateLifeTimeSE.Stop();

            if(null != this._particle_systems)
            {
                for(int i = 0; i < this._particle_systems.Length; i++)
                {
                    ParticleSystem ps = this._particle_systems[i];
                    if(null == ps)
                        continue;

                    var main = ps.main;
                    main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;

                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }

            if(null != this._animators)
            {
                for(int i = 0, count = this._animators.Length; i < count; ++i)
                    this._animators[i].speed = 0.0f;
            }

            if(null != this._mesh_renderers)
            {
                for(int i = 0, count = this._mesh_renderers.Length; i < count; ++i)
                    this._mesh_renderers[i].enabled = false;
            }

            if(null != this._lights)
            {
                for(int i = 0, count = this._lights.Length; i < count; ++i)
                    this._lights[i].enabled = false;
            }

            if(null != this._trail_renderers)
            {
                for(int i = 0, count = this._trail_renderers.Length; i < count; ++i)
                    this._trail_renderers[i].emitting = false;
            }
        }

        /// <summary>
        /// Destroy calls Finish, which by default is Stop.
        /// </summary>
        public virtual void Finish()
        {
            this.Stop();
        }
    }
}
