/*
 * Fades a dust particle linearly from a grey level of 105 to 0 over ten seconds, draws it with the
 * explosion particle sprite, and disposes it once that time has passed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.Rendering;



namespace TheBridge.Particles
{
    class DustAction : IParticleAction
    {
        const long Duration = 100000000; //10 seconds

        readonly float layerDepth;

        public DustAction(float layerDepth)
        {
            this.layerDepth = layerDepth;
        }

        public void Update(Particle particle)
        {
            if (particle.CreationTime + DustAction.Duration < GameClock.DTNow)
            {
                particle.Dispose();
                return;
            }

            // Every channel fades together: halfway through, fraction is 0.5 and each channel is
            // 52.
            float fraction = 1.0f - (((float)(GameClock.DTNow - particle.CreationTime)) / (float)DustAction.Duration);
            particle.color.A = particle.color.B = particle.color.G = particle.color.R = (byte)(fraction * 105);
        }

        public void Draw(Particle particle)
        {
            // The depth slides from layerDepth at creation to layerDepth - 0.001 at the end, so
            // older dust sits at a slightly lower depth than newer dust.
            Drawer.Draw(TextureStatic.Get(ImageType.ExplosionParticle), particle.Position, TextureStatic.GetClipRectangle(ImageType.ExplosionParticle, 0), particle.color, particle.Rotation,
                TextureStatic.GetOrigin(ImageType.ExplosionParticle, 0), particle.Scale, SpriteEffects.None, layerDepth - 0.001f + 0.001f * (1.0f - ((float)(GameClock.DTNow - particle.CreationTime)) / (float)DustAction.Duration));
        }
    }
}
