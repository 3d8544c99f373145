// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are simulated. It holds its settings and
// play state: Play starts it (with its child systems when asked), Stop stops it, and a non-looping system counts as
// stopped once its duration plus the longest start lifetime of game time has passed. The main and emission modules
// are structs that read and write the system they came from, as in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;
        private float _playStartTime;

        internal float _duration = 5f;
        internal bool _loop = true;
        internal MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        internal MinMaxCurve _startRotationZ = new MinMaxCurve(0f);
        internal bool _emissionEnabled = true;
        internal float _rateOverTimeMultiplier = 10f;
        internal float _rateOverDistanceMultiplier;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying
        {
            get
            {
                if (_playing && !_loop && Time.time - _playStartTime >= _duration + _startLifetime.constantMax)
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        public bool isStopped => !isPlaying;

        public bool isEmitting => isPlaying && _emissionEnabled;

        /// <summary>Seconds since Play, while playing (wraps over the duration when looping).</summary>
        public float time
        {
            get
            {
                if (!isPlaying)
                {
                    return 0f;
                }
                float elapsed = Time.time - _playStartTime;
                return _loop && _duration > 0f ? elapsed % _duration : Mathf.Min(elapsed, _duration);
            }
        }

        /// <summary>How many times Clear() ran (nothing is simulated, so this is what can be checked).</summary>
        public int clearCount { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var system in Targets(withChildren))
            {
                if (!system.isPlaying)
                {
                    system._playing = true;
                    system._playStartTime = Time.time;
                }
            }
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var system in Targets(withChildren))
            {
                system._playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.clearCount++;
                }
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (var system in Targets(withChildren))
            {
                system.clearCount++;
            }
        }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || gameObject == null)
            {
                return new[] { this };
            }
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get { return _system._duration; }
                set { _system._duration = value; }
            }

            public bool loop
            {
                get { return _system._loop; }
                set { _system._loop = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return _system._startLifetime; }
                set { _system._startLifetime = value; }
            }

            public MinMaxCurve startRotationZ
            {
                get { return _system._startRotationZ; }
                set { _system._startRotationZ = value; }
            }

            public float startRotationZMultiplier
            {
                get { return _system._startRotationZ.curveMultiplier; }
                set { _system._startRotationZ.curveMultiplier = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get { return _system._emissionEnabled; }
                set { _system._emissionEnabled = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return _system._rateOverTimeMultiplier; }
                set { _system._rateOverTimeMultiplier = value; }
            }

            public float rateOverDistanceMultiplier
            {
                get { return _system._rateOverDistanceMultiplier; }
                set { _system._rateOverDistanceMultiplier = value; }
            }
        }

        /// <summary>A value given as a constant or a random range between two constants (curves are not kept).</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
                curveMultiplier = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curveMultiplier = 1f;
            }

            public ParticleSystemCurveMode mode { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant
            {
                get { return constantMax; }
                set
                {
                    constantMin = value;
                    constantMax = value;
                }
            }

            /// <summary>For a constant curve the multiplier is the constant itself, as in Unity.</summary>
            public float curveMultiplier
            {
                get { return mode == ParticleSystemCurveMode.Constant ? constantMax : _multiplier; }
                set
                {
                    if (mode == ParticleSystemCurveMode.Constant)
                    {
                        constantMin = value;
                        constantMax = value;
                    }
                    _multiplier = value;
                }
            }

            private float _multiplier;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }
}
