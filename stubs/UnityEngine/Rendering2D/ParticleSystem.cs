// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are simulated. It holds its settings and
// play state: Play starts it (with its child systems when asked), Stop stops it. The main and emission modules are
// structs that read and write the system they came from, as in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;
        private float _duration = 5f;
        private MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        private float _startRotationZMultiplier;
        private bool _emissionEnabled = true;
        private float _rateOverTimeMultiplier = 10f;
        private float _rateOverDistanceMultiplier;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => _playing;

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var system in Targets(withChildren))
            {
                system._playing = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored and the flag clears at once. In Unity, StopEmitting lets live
        /// particles finish before the system stops.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var system in Targets(withChildren))
            {
                system._playing = false;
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

            /// <summary>
            /// Read-only here, as is startLifetime below. In Unity both module properties can also
            /// be set.
            /// </summary>
            public float duration => _system._duration;

            public MinMaxCurve startLifetime => _system._startLifetime;

            public float startRotationZMultiplier
            {
                get { return _system._startRotationZMultiplier; }
                set { _system._startRotationZMultiplier = value; }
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

        /// <summary>A value given as a constant (curves are not kept).</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }

            public float constantMax { get; }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }
}
