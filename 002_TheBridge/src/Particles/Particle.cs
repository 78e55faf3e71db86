using Microsoft.Xna.Framework;

namespace TheBridge.Particles
{
    /// <summary>
    /// One particle of a ParticleContainer. Position and color are fields so that actions can
    /// change them in place.
    /// </summary>
    class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Color color;
        public float Scale;
        public float Rotation;
        public float RotationVelocity;
        /// <summary>GameClock.DTNow when the particle was added.</summary>
        public long CreationTime;
        /// <summary>Lifetime in GameClock.DTNow ticks; 0 leaves the end to the action.</summary>
        public long Duration;
        /// <summary>A number of this particle alone, which actions use to pick an animation frame.</summary>
        public int ActionUniqueIdentifier;
        public IParticleAction Action;
        public bool Disposed;

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
