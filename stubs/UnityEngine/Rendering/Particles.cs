// Stand-in for Unity's UnityEngine.ParticleSystem (the engine can't be had here): no particles are simulated; it keeps
// its playing state and the module values the game sets (modules are views onto their system, as in Unity).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float duration = 5f;
        private MinMaxCurve startSpeed = new MinMaxCurve(5f, 5f);
        private float rateOverTimeMultiplier = 10f;

        /// <summary>
        /// The flag changes only through Play and Stop here; in Unity a non-looping system stops
        /// playing by itself once its duration and its particles' lifetimes are over.
        /// </summary>
        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren)) ps.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren)) ps.isPlaying = false;
        }

        public void Clear(bool withChildren = true) { }

        private ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public float rateOverTimeMultiplier { get => system.rateOverTimeMultiplier; set => system.rateOverTimeMultiplier = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }
    }
}
