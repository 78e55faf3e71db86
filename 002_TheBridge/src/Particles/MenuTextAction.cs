/*
 * Fades a menu-text particle's colour in and then out over the particle's own Duration and
 * disposes it afterwards; Draw paints nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.Rendering;

namespace TheBridge.Particles
{
    class MenuTextAction : IParticleAction
    {
        public void Update(Particle particle)
        {
            if (particle.CreationTime + particle.Duration < GameClock.DTNow)
            {
                particle.Dispose();
                return;
            }

            float fraction = ((float)(GameClock.DTNow - particle.CreationTime)) / particle.Duration;
            fraction = fraction - .5f;
            fraction *= fraction;
            fraction *= fraction;
            // Gives 1 - 256 * (t - 0.5)^8: 0 at both ends, 1 at the middle and near 1 for most of
            // the span; at t = 0.25 it is about 0.996, so the channels reach 127.
            fraction = 1 - (256 * fraction*fraction);

            particle.color.A = particle.color.B = particle.color.G = particle.color.R = (byte) (fraction * 128); 
        }

        public void Draw(Particle particle)
        {

        }

        public MenuTextAction()
        {
        }
    }
}
