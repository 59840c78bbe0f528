// Stand-in for the Unity engine's ParticleSystem. Nothing is drawn and nothing is emitted on its own
// (no emission rate, shape or curves): the system keeps its values (start colour, emission module),
// it plays from Play to Stop (IsAlive), and the particles the game emits through Emit are kept and live
// for real: each moves by its velocity and ages by game time (Time.time, so a time scale of 0 stops
// them) until its lifetime runs out, in the system's own space. Simulate pauses the system and
// advances them by the time it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        List<Particle> m_Particles = new List<Particle>();
        float m_LastTime = -1f;
        bool m_Playing;
        bool m_Paused; // stepped by Simulate only, until Play
        bool m_EmissionEnabled = true;
        Color m_StartColor = Color.white;

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            internal Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }

            // No size-over-lifetime module here, so the size is the start size throughout.
            public float GetCurrentSize(ParticleSystem system)
            {
                return startSize;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_EmissionEnabled; }
                set { m_System.m_EmissionEnabled = value; }
            }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Stop() { Stop(true); }

        // Stops emitting; the particles alive go on until their lifetime ends.
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
        }

        // Playing, or still holding live particles (here or, withChildren, in a child system).
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Playing || ps.particleCount > 0) return true;
            return false;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Emit(EmitParams emitParams, int count)
        {
            Advance();
            for (int i = 0; i < count; i++)
            {
                Particle p = new Particle();
                p.position = emitParams.position;
                p.velocity = emitParams.velocity;
                p.rotation = emitParams.rotation;
                p.startSize = emitParams.startSize;
                p.startLifetime = emitParams.startLifetime;
                p.remainingLifetime = emitParams.startLifetime;
                m_Particles.Add(p);
            }
        }

        public int particleCount
        {
            get
            {
                Advance();
                return m_Particles.Count;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            Advance();
            int n = System.Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Advance();
            m_Particles = new List<Particle>(particles);
            if (size < m_Particles.Count) m_Particles.RemoveRange(size, m_Particles.Count - size);
        }

        // Pauses the system and moves and ages its particles by t seconds (after clearing them when
        // restart), removing those whose lifetime ran out. Game time no longer moves them until Play.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Advance();
                ps.m_Paused = true;
                ps.m_Playing = false;
                if (restart) ps.m_Particles.Clear();
                ps.Step(t);
            }
        }

        // Brings the particles up to the current game time.
        void Advance()
        {
            float now = Time.time;
            float dt = m_LastTime < 0f ? 0f : now - m_LastTime;
            m_LastTime = now;
            if (dt > 0f && !m_Paused) Step(dt);
        }

        void Step(float dt)
        {
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    m_Particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                m_Particles[i] = p;
            }
        }
    }
}
