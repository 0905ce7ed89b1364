// Stand-in for Unity's ParticleSystem: a data holder for its settings and play state; no particles are simulated.
// Its modules are structs, as in Unity, whose setters write through to the owning system.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Holds only a constant; Unity's MinMaxCurve also has curve and random-between-values
        /// modes, which have no counterpart here.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Particle
        {
            public Vector3 velocity;
            public float remainingLifetime;
            public float startLifetime;
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get { return _ps._duration; } set { _ps._duration = value; } }
            public MinMaxCurve startLifetime { get { return _ps._startLifetime; } set { _ps._startLifetime = value; } }
            public MinMaxGradient startColor { get { return _ps._startColor; } set { _ps._startColor = value; } }
            public int maxParticles { get { return _ps._maxParticles; } set { _ps._maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxCurve y { get { return _ps._velocityY; } set { _ps._velocityY = value; } }
        }

        float _duration = 5f;
        MinMaxCurve _startLifetime = 5f;
        MinMaxGradient _startColor = Color.white;
        int _maxParticles = 1000;
        bool _emissionEnabled = true;
        MinMaxCurve _velocityY;
        readonly List<Particle> _particles = new List<Particle>();
        bool _playing = true;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return _playing; } }

        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }

        /// <summary>
        /// Only particles stored by SetParticles come back, since nothing here emits or ages
        /// particles, unlike Unity, where a playing system spawns them over time.
        /// </summary>
        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, _particles.Count);
            for (int i = 0; i < n; i++) particles[i] = _particles[i];
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < _maxParticles; i++) _particles.Add(particles[i]);
        }
    }
}
