/*
 * Covers the screen with a gray backdrop while the active level is reset, then fades the backdrop
 * away once frame timing has settled. The backdrop fades in first. Once a frame has been drawn
 * fully opaque, Update sets FadingOut, resets the first Level in the screen list and disposes
 * overlay screens. Update and Draw then count frames, and after more than one of each the screen
 * samples real update intervals to decide when to fade out. It disposes itself at zero
 * transparency.
 */
using System;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;

namespace TheBridge.Screens
{
    class RestartingScreen : GameScreen
    {
        public readonly tfloat Transparency;

        int drawCountAfterReset;
        bool hasStartedFadingOut;
        int updateCountAfterReset;
        /// <summary>
        /// Holds the most recent wall-clock gaps between updates, up to 15, in DateTime ticks of
        /// 100 ns each.
        /// </summary>
        readonly FixedQueue<long> updateTimes;
        bool StartLevel;

        readonly long screenCreationTime;
        /// <summary>
        /// Starts at screenCreationTime, so the first sampled gap spans the whole wait since
        /// creation.
        /// </summary>
        long lastUpdateTime;
        bool hasDrawnAfterFullTransparency;

        public RestartingScreen()
            : base(false)
        {
            Transparency = new tfloat(0);
            Transparency.GoTo(1, 0.5f, true, TransitionType.Cubic);
            drawCountAfterReset = 0;
            updateCountAfterReset = 0;
            hasStartedFadingOut = false;
            updateTimes = new FixedQueue<long>(15);
            StartLevel = false;

            screenCreationTime = DateTime.UtcNow.Ticks;

            lastUpdateTime = screenCreationTime;

            hasDrawnAfterFullTransparency = false;
        }

        public override void Update()
        {
            base.Update();

            if (updateCountAfterReset > 1 && drawCountAfterReset > 1 && !hasStartedFadingOut && Transparency.Value == 1)
            {
                DateTime now = DateTime.UtcNow;

                long nowTicks = now.Ticks;

                updateTimes.Push(nowTicks - lastUpdateTime);

                lastUpdateTime = nowTicks;

                // 250000 ticks is 25 ms, so the fade starts once a full queue has every gap under
                // 25 ms. It also starts unconditionally once more than 40000000 ticks, which is 4
                // s, have passed since creation.
                if ((updateTimes.Count == updateTimes.MaxSize && updateTimes.Max() < 250000) || screenCreationTime + 40000000 < nowTicks)
                    StartLevel = true;

                if (StartLevel)
                {
                    hasStartedFadingOut = true;

                    Transparency.GoTo(0, 0.5f, true, TransitionType.Cubic);
                }
            }

            if (FadingOut)
                updateCountAfterReset++;

            // Runs once, because setting FadingOut inside keeps this block from repeating on later
            // frames.
            if (!FadingOut && Transparency.Value == 1 && hasDrawnAfterFullTransparency)
            {
                if (GameWorld.screens == null)
                    return;

                FadingOut = true;

                TimeBacktracker.ForceEnd();

                for (int i = 0; i < GameWorld.screens.Count; i++)
                {
                    // Only the first Level found in the screen list is reset.
                    Level l = GameWorld.screens[i] as Level;

                    if (l != null)
                    {
                        l.camera.cinematics.ForceDone();

                        l.Reset();

                        break;
                    }
                }

                GC.Collect();

                GameClock.DTNow = DateTime.UtcNow.Ticks;

                for (int i = 0; i < GameWorld.screens.Count; i++)
                {
                    GameScreen g = GameWorld.screens[i];

                    if (g.IsPauseScreen || g is LevelOverScreen || g is LoadingScreen || g is W3L2ExplosionScreen)
                        g.Disposed = true;
                }
            }

            if (FadingOut && Transparency.Value == 0)
            {
                Disposed = true;
            }

            Transparency.Update();
        }

        public override void Draw()
        {
            base.Draw();

            if (FadingOut)
                drawCountAfterReset++;

            // Update waits for this flag, so the reset only happens after at least one
            // full-opacity frame has been drawn.
            if (Transparency.Value >= 1f)
                hasDrawnAfterFullTransparency = true;

            Drawer.Draw(
                TextureStatic.Get(ImageType.Backdrop),
                Drawer.SlightlyBufferedRectangle,
                null,
                GaussianSmoothing.DeepGray * Transparency.Value,
                0f,
                Vector2.Zero,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                0.99999f);
        }

    }
}
