/*
 * Fades a full-screen overlay in while Drawer.MirrorScreen is set and out again once it clears,
 * and adds a second, faint copy whose brightness wavers over time. Update has to run before Draw
 * each frame, because Draw uses only the static transp that Update computes. The two timestamps
 * mark where the current fade began: lastNotActiveTime for fading in and lastActiveTime for fading
 * out.
 */
namespace TheBridge.LevelObjects.SceneryObjects
{
    using Clock;
    using GameElements;
    using Levels;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Rendering;
    using System;

    /// <summary>
    /// Fades a flickering overlay in while the screen is mirrored, and out again afterwards.
    /// </summary>
    internal static class MaskFilter
    {
        /// <summary>
        /// The last time at which the mirror screen was not active.
        /// </summary>
        public static long lastNotActiveTime = 0;

        /// <summary>
        /// The last time at which the mirror screen was active.
        /// </summary>
        public static long lastActiveTime = 0;

        /// <summary>
        /// The current transparency.
        /// </summary>
        private static float transp = 0;

        /// <summary>
        /// The time at which this object was created.
        /// </summary>
        private static readonly long createTime = GameClock.DTNow;
        
        public static void Update()
        {
            // Zero means "not yet set", so the first Update call starts both timestamps at the
            // current time.
            if (lastNotActiveTime == 0)
            {
                lastNotActiveTime = GameClock.DTNow;
            }
            if (lastActiveTime == 0)
            {
                lastActiveTime = GameClock.DTNow;
            }
            if (Drawer.MirrorScreen)
            {
                lastActiveTime = GameClock.DTNow;

                // Ramps linearly at 7e-8 per clock unit, so it reaches 1 after about 14,285,714
                // units, then is squared to ease in; for example, half-way gives 0.25.
                transp = MathHelper.Clamp((GameClock.DTNow - lastNotActiveTime) * 7e-9f * 10, 0, 1);
                transp *= transp;
            }
            else
            {
                lastNotActiveTime = GameClock.DTNow;

                // Once transp reaches 0, this branch stops recomputing it, so it stays 0 until
                // mirroring starts again.
                if (transp > 0)
                {
                    transp = 1 - MathHelper.Clamp((GameClock.DTNow - lastActiveTime) * 7e-9f * 10, 0, 1);
                    transp *= transp;
                }
            }
            // Both branches rebuild transp from the timestamps each frame, so this halving does
            // not build up, and the overlay peaks at 0.5.
            transp *= 0.5f;
        }

        public static void Draw()
        {
            if (transp > 0)
            {
                Drawer.Draw(
                    TextureStatic.Get(ImageType.NMOverlay),
                    Drawer.Center,
                    null,
                    Color.White * transp * OverlayDisplay.Transparency,
                    0,
                    TextureStatic.GetOrigin(ImageType.NMOverlay),
                    2.06f,
                    SpriteEffects.None,
                    0.99f);

                float interp = (float)((GameClock.DTNow - createTime) * 0.000000100);

                // intens moves between 0 and 0.1 once shifted, giving the second layer a faint
                // flicker on top of the first.
                float intens = (float)Math.Cos(0.7412369251251221 * Math.Cos(interp * 1.852145f) + 0.24486400187015533 * Math.Sin(2.1236 * interp));

                intens = (intens + 1) * 0.05f;

                Drawer.Draw(
                    TextureStatic.Get(ImageType.NMOverlay),
                    Drawer.Center,
                    null,
                    Color.White * (transp * intens) * OverlayDisplay.Transparency,
                    0,
                    TextureStatic.GetOrigin(ImageType.NMOverlay),
                    2.06f,
                    SpriteEffects.None,
                    0.990001f);
            }
        }
    }
}
