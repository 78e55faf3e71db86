/*
 * Draws a screen overlay made of a small particle system and a vignette. Initiallize must run
 * first to create a 20-particle container and the emitter that feeds it OverlayAction particles at
 * the given depth. Update advances the emitter and then the particles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Cameras;
using TheBridge.Particles;

namespace TheBridge.Rendering
{
    static class OverlayDisplay
    {
        static ParticleContainer particles;
        static RandomEmitter emitter;
        public static float Transparency;

        public static void Initiallize(float layerDepth)
        {
            Transparency = 1;
            particles = new ParticleContainer(20);
            emitter = new RandomEmitter(particles, 5000000,0.5f, new OverlayAction(layerDepth));
        }

        public static void Update()
        {
            emitter.Update();
            particles.Update();
        }

        public static void Draw()
        {
            particles.Draw();
            // The vignette covers SlightlyBufferedRectangle, slightly past the canvas edges, at
            // almost the back depth, and Transparency scales its alpha.
            Drawer.Draw(TextureStatic.Get(ImageType.Vignette), Drawer.SlightlyBufferedRectangle, null, Color.White * Transparency, 0, Vector2.Zero, SpriteEffects.None, .999999f);
        }
    }
}
