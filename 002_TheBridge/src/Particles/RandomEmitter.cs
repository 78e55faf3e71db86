/*
 * Spawns one particle at a time into the given ParticleContainer, at a random screen position
 * picked to lie far from the particles already there, with a random launch speed and direction.
 * Update must be called every frame: once NextParticleTime has passed it counts frames between
 * launches, and after each launch it pushes NextParticleTime forward by ParticleDelay.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.Rendering;

namespace TheBridge.Particles
{
    class RandomEmitter
    {
        public IParticleAction Action;
        private readonly float velocity;
        public long NextParticleTime;
        public long ParticleDelay;
        public ParticleContainer particles;
        internal Random random;
        /// <summary>
        /// Counts down Update calls made after NextParticleTime has passed; the post-decrement test
        /// fires when the old value is 0, so the first launch comes on the sixth such call and
        /// later ones on every eighteenth.
        /// </summary>
        private int framesUntilNextLaunch;
        Vector2 location;
        public RandomEmitter(ParticleContainer particleContainer, long particleDelay, float particleLaunchVelocity, IParticleAction action) 
        {
            this.ParticleDelay = particleDelay;
            this.NextParticleTime = GameClock.DTNow + particleDelay;
            this.velocity = particleLaunchVelocity;
            this.Action = action;
            this.particles = particleContainer;
            random = new Random();
            location = new Vector2();
            framesUntilNextLaunch = 5;
        }

        public void Update()
        {
            if (NextParticleTime < GameClock.DTNow)
            {
                if (this.framesUntilNextLaunch-- <= 0)
                {
                    this.framesUntilNextLaunch = 17;
                    if (particles != null)
                    {
                        float distSquared;
                        float minDistSquared = float.MinValue;
                        float newX = 0, newY = 0;
                        // Best-candidate sampling over a 1920 by 1080 area: of 30 random points,
                        // keep the one whose nearest existing particle is farthest away. With no
                        // particles every candidate scores float.MaxValue, so the first one is
                        // kept.
                        for (int k = 0; k < 30; k++)
                        {
                            location.X = (float)(random.NextDouble() * 1920);
                            location.Y = (float)(random.NextDouble() * 1080);
                            float minimumDistSquared = float.MaxValue;
                            for (int i = 0; i < particles.Particles.Count; i++)
                            {
                                Particle p = particles.Particles[i];
                                float x = p.Position.X - location.X, y = p.Position.Y - location.Y;
                                distSquared = x * x + y * y;
                                if (distSquared < minimumDistSquared)
                                {
                                    minimumDistSquared = distSquared;
                                }
                            }

                            if (minimumDistSquared > minDistSquared)
                            {
                                minDistSquared = minimumDistSquared;
                                newX = location.X;
                                newY = location.Y;
                            }
                        }

                        location.X = newX;
                        location.Y = newY;

                        // Speed is uniform in [0, velocity) and the direction uniform over a full
                        // turn.
                        float vel = (float) (random.NextDouble()*velocity);
                        float angle = (float) (random.NextDouble()*MathHelper.TwoPi);
                        particles.Add(location.X, location.Y, 
                            (float)(vel*Math.Cos(angle)), (float)(vel*Math.Sin(angle)), //velocity 
                            Color.White, // renderer.color 
                            3, // scale 
                            0, // rotation 
                            .003f, // rotationVel 
                            0, // type 
                            0, // num bounces 
                            Action);
                    }

                    // Advanced only when a launch happens, and also when particles is null, so the
                    // schedule keeps moving without a container.
                    this.NextParticleTime += this.ParticleDelay;
                }


            }
        }
    }
}
