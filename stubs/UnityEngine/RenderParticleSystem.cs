// Stand-in for the Unity engine (UnityEngine): ParticleSystem, which plays and stops but emits nothing.
namespace UnityEngine
{
    /// <summary>No particle is simulated: the system holds the particles the code sets and no others.</summary>
    [BlankPlaceholder]
    public class ParticleSystem : Component
    {
        bool playing;
        Particle[] particles = new Particle[0];
        float startRotationValue;

        public bool isPlaying => playing;
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public MainModule main => new MainModule(this);

        public void Play() => playing = true;
        public void Stop() => playing = false;

        public int GetParticles(Particle[] buffer)
        {
            int n = System.Math.Min(buffer.Length, particles.Length);
            System.Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[size];
            System.Array.Copy(buffer, particles, size);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 color { get; set; }
        }

        /// <summary>A view onto its system: a copy held in a local still sets the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public Color startColor { get => system.startColor; set => system.startColor = value; }
            public float startRotation { get => system.startRotationValue; set => system.startRotationValue = value; }
        }
    }
}
