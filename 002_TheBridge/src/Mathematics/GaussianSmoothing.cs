/*
 * Runs one shared screen fade whose darkness follows a bell curve over a fixed duration. Each
 * Update call advances it by a fixed step, and it is drawn as a full-screen overlay. Every static
 * entry point first creates a zero-length instance if none exists, and that instance counts as
 * finished at once, so no setup call is needed. SetFadeOut replaces the instance only when none
 * exists or the current one has finished, so a fade that is still running is never restarted.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;

namespace TheBridge.Mathematics
{
    using TheBridge.Screens;

    using ImageType = TheBridge.Rendering.ImageType;
    
    internal class GaussianSmoothing
    {
        private byte darkness;
        private readonly float duration;

        public static Color DeepGray = new Color(.1f, .1f, .1f, 1f);

        private static GaussianSmoothing Instance;
        private long now;

        public static bool IgnoreUntilDone = false;

        public GaussianSmoothing(float durationInSeconds)
        {
            duration = durationInSeconds;
            darkness = 255;
            now = 0;
        }

        public static void SetFadeOut(float durationInSeconds)
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(durationInSeconds);
            else if (Instance.Done())
                Instance = new GaussianSmoothing(durationInSeconds);
        }

        public static void Update()
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(0f);

            Instance.UpdateInstance();
        }

        public static void Draw()
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(0f);

            Instance.DrawInstance();
        }

        private void DrawInstance()
        {
            // Nothing is drawn once the fade has finished or while IgnoreUntilDone is set.
            if (!Done() && !IgnoreUntilDone)
            {
                // darkFactor is darkness turned around: a darkness of 255 gives 0 and a darkness
                // of 0 gives 1.
                var darkFactor = ((255 - (byte) MathHelper.Clamp(darkness, 0f, 255f))) / 255f;
                darkFactor = MathHelper.Clamp(darkFactor, 0f, 1f);
                
                // Near the peak, when darkFactor is above 0.95, an opaque black quad is drawn as
                // well as the tinted layer.
                if (darkFactor > 0.95f)
                    Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Drawer.ThreeTimesRectangle, null, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, .99998f);

                // Once the game has started, the tinted layer uses the backdrop texture in
                // DeepGray; before that, it is plain black.
                if (StartScreen.HasStartedGame)
                    Drawer.Draw(TextureStatic.Get(ImageType.Backdrop), Drawer.SlightlyBufferedRectangle, null, DeepGray * darkFactor, 0f, Vector2.Zero, SpriteEffects.None, .99999f);
                else
                    Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Drawer.ThreeTimesRectangle, null, Color.Black * darkFactor, 0f, Vector2.Zero, SpriteEffects.None, .99999f);
            }
        }

        private bool Done()
        {
            // duration is in seconds and now is in ticks at 1e7 per second, so a 2 s fade ends at
            // 20,000,000 ticks. Reaching the end also clears IgnoreUntilDone.
            if ((long) (duration*1e7f) <= now)
            {
                IgnoreUntilDone = false;
                return true;
            }
            return false;
        }

        private void UpdateInstance()
        {
            // Each call adds 100,000 ticks, one hundredth of a second, whatever the real frame
            // time is. A 2 s fade therefore takes 200 calls.
            now += 100000L;

            if (Done())
            {
                darkness = 255;
                return;
            }

            // x runs from -2.5 at the start, through 0 at the midpoint, to 2.5 at the end.
            // Darkness, 255 - 255*exp(-x²), is about 254 at both ends and 0 at the midpoint, so
            // the screen is darkest halfway through.
            var x = ((float) now/1e7f - duration/2f)*5f/duration;
            darkness = (byte) (255d - 255d*Math.Exp(-x*x));
        }

        public static byte GetDarkness()
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(0f);

            return Instance.darkness;
        }

        public static bool IsDone()
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(0f);

            return Instance.Done();
        }

        public static bool IsHalfway()
        {
            if (Instance == null)
                Instance = new GaussianSmoothing(0f);

            // duration*5,000,000 is half the duration in ticks, for example 10,000,000 for a 2 s
            // fade.
            return (long)(Instance.duration * 5000000) < Instance.now;
        }
    }
}
