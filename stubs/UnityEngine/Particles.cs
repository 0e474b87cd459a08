// Stand-in for Unity's particle systems (UnityEngine): no particles are drawn; a system keeps its sizes and rates (no colours) and whether it plays.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            /// <summary>
            /// Only a constant is kept. Unity's MinMaxCurve also has a mode, curves and a min and
            /// max pair.
            /// </summary>
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>Nothing reads a colour back, so none is kept.</summary>
        public struct MinMaxGradient
        {
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(); }
        }

        /// <summary>The modules write through to their system, as Unity's do.</summary>
        public struct MainModule
        {
            internal ParticleSystem m_system;
            public MinMaxCurve startSize { get { return m_system.m_startSize; } set { m_system.m_startSize = value; } }
            public MinMaxGradient startColor { get { return m_system.m_startColor; } set { m_system.m_startColor = value; } }
            public bool playOnAwake { get { return m_system.m_playOnAwake; } set { m_system.m_playOnAwake = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_system;
            public MinMaxCurve rateOverTime { get { return m_system.m_rateOverTime; } set { m_system.m_rateOverTime = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem m_system;
            public MinMaxGradient color { get { return m_system.m_colorOverLifetime; } set { m_system.m_colorOverLifetime = value; } }
        }

        internal MinMaxCurve m_startSize = 1f;
        internal MinMaxGradient m_startColor = Color.white;
        internal bool m_playOnAwake = true;
        internal MinMaxCurve m_rateOverTime = 10f;
        internal MinMaxGradient m_colorOverLifetime = Color.white;

        private bool? m_played; // null until Play or Stop: playing on awake until then

        public bool isPlaying => gameObject.activeInHierarchy && (m_played ?? m_playOnAwake);

        public MainModule main => new MainModule { m_system = this };
        public EmissionModule emission => new EmissionModule { m_system = this };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { m_system = this };

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Set(true, withChildren); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Set(false, withChildren); }

        private void Set(bool playing, bool withChildren)
        {
            m_played = playing;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_played = playing;
        }
    }
}
