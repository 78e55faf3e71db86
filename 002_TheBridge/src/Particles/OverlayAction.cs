/*
 * Fades each overlay particle in and out over a fixed lifetime and draws it with the texture
 * variant its ActionUniqueIdentifier selects; Update sets the colour that Draw uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.Rendering;

namespace TheBridge.Particles
{

    class OverlayAction : IParticleAction
    {
        private const long Duration = (long)1e8;

        private readonly float layerDepth;
        public OverlayAction(float layerDepth)
        {
            this.layerDepth = layerDepth;
        }

        public void Update(Particle particle)
        {
            if (particle.CreationTime + Duration < GameClock.DTNow)
            {
                particle.Dispose();
                return;
            }

            // With age fraction t from 0 to 1, 1 - |(2 - 2t) - 1| rises from 0 to 1 at t = 0.5 and
            // falls back to 0; t = 0.25 gives 0.5. All four channels get one byte, so colour and
            // alpha fade together.
            float intensity = (1f - Math.Abs(MathHelper.Lerp(2, 0, (float)(GameClock.DTNow - particle.CreationTime) / (float)Duration) - 1)) * OverlayDisplay.Transparency;
            particle.color.A =
            particle.color.B =
            particle.color.G =
            particle.color.R = (byte)(intensity * 255);
        }

        public void Draw(Particle particle)
        {
            // Depth slides from layerDepth at birth down to layerDepth - .001 at the end of the
            // lifetime.
            Drawer.Draw(TextureStatic.Get(ImageType.OverlayParticle, (int)particle.ActionUniqueIdentifier), 
                particle.Position, 
                TextureStatic.GetClipRectangle(ImageType.OverlayParticle, particle.ActionUniqueIdentifier),
                particle.color,
                particle.Rotation,
                TextureStatic.GetOrigin(ImageType.OverlayParticle, particle.ActionUniqueIdentifier), 
                particle.Scale,
                SpriteEffects.None,
                layerDepth - .001f + .001f * (1 - ((float)(GameClock.DTNow - particle.CreationTime)) / Duration));

        }
    }
}
