using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Clock;

namespace TheBridge.Particles
{
    /// <summary>
    /// Holds up to maxParticles live particles. Update moves them, lets their action update them,
    /// and drops those that are disposed or have outlived a non-zero duration.
    /// </summary>
    class ParticleContainer
    {
        public List<Particle> Particles;
        protected int maxParticles;
        /// <summary>Counts every particle added, so each gets its own ActionUniqueIdentifier.</summary>
        int added;

        public ParticleContainer(int maxParticles) : this(maxParticles, false)
        {
        }

        public ParticleContainer(int maxParticles, bool unused)
        {
            this.maxParticles = maxParticles;
            Particles = new List<Particle>();
        }

        public void Add(float x, float y, float vx, float vy, Color color, float scale, float rotation, float rotationVelocity, long duration, IParticleAction action)
        {
            // A full container takes no more particles until some are dropped.
            if (Particles.Count >= maxParticles)
                return;
            Particles.Add(new Particle
            {
                Position = new Vector2(x, y),
                Velocity = new Vector2(vx, vy),
                color = color,
                Scale = scale,
                Rotation = rotation,
                RotationVelocity = rotationVelocity,
                CreationTime = GameClock.DTNow,
                Duration = duration,
                ActionUniqueIdentifier = added++,
                Action = action
            });
        }

        /// <summary>The type and bounce count are not used by any particle; they give no duration.</summary>
        public void Add(float x, float y, float vx, float vy, Color color, float scale, float rotation, float rotationVelocity, int type, long numBounces, IParticleAction action)
        {
            Add(x, y, vx, vy, color, scale, rotation, rotationVelocity, 0L, action);
        }

        public virtual void Update()
        {
            foreach (Particle particle in Particles)
            {
                particle.Position += particle.Velocity;
                particle.Rotation += particle.RotationVelocity;
                if (particle.Duration != 0 && particle.CreationTime + particle.Duration < GameClock.DTNow)
                    particle.Dispose();
                else if (particle.Action != null)
                    particle.Action.Update(particle);
            }
            Particles.RemoveAll(particle => particle.Disposed);
        }

        public void Draw()
        {
            foreach (Particle particle in Particles)
            {
                if (!particle.Disposed && particle.Action != null)
                    particle.Action.Draw(particle);
            }
        }

        public void Reset()
        {
            Particles.Clear();
        }

        public void SetAllCreationTimesToNow()
        {
            foreach (Particle particle in Particles)
            {
                particle.CreationTime = GameClock.DTNow;
            }
        }
    }
}
