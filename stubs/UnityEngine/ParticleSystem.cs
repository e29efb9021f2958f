// Stand-in for UnityEngine.ParticleSystem, its modules and ParticleSystemRenderer (Unity engine): values held, play state kept, nothing emitted.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        MinMaxGradient startColor = new MinMaxGradient(Color.white);
        bool velocityEnabled;
        ParticleSystemSimulationSpace velocitySpace;
        MinMaxCurve velocityX, velocityY, velocityZ;
        bool playing;

        public bool isPlaying { get { return playing; } }
        public MainModule main { get { return new MainModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public void Play(bool withChildren = true) { ForEach(withChildren, p => p.playing = true); }
        public void Stop(bool withChildren = true) { ForEach(withChildren, p => p.playing = false); }
        /// <summary>
        /// The empty body removes nothing in this stub, where no particles are ever emitted; in
        /// Unity, Clear removes the particles that are alive.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        void ForEach(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMax = constant; }
            public float constantMax;
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public Color colorMin;
            public Color colorMax;
            public Color color { get { return colorMax; } set { colorMax = value; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.velocityEnabled; } set { ps.velocityEnabled = value; } }
            public ParticleSystemSimulationSpace space { get { return ps.velocitySpace; } set { ps.velocitySpace = value; } }
            public MinMaxCurve x { get { return ps.velocityX; } set { ps.velocityX = value; } }
            public MinMaxCurve y { get { return ps.velocityY; } set { ps.velocityY = value; } }
            public MinMaxCurve z { get { return ps.velocityZ; } set { ps.velocityZ = value; } }
        }
    }
}
