/*
 * Shows a full-screen black cover that stays opaque for a delay, then fades out and disposes
 * itself. The first Update calls BeginFadeOut, which schedules when the fade starts and resets the
 * game clock. Once the clock reaches that time and no transition is running, Update starts a cubic
 * fade to zero. It flags Disposed when transparency reaches zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Screens
{
    class ShowStorageDeviceScreen : GameScreen
    {
        private long startFadeOutTime;
        private readonly tfloat transparency;

        public ShowStorageDeviceScreen() : base(true)
        {
            // MaxValue keeps the fade from starting until BeginFadeOut sets a real start time.
            startFadeOutTime = Int64.MaxValue;

            transparency = new tfloat(1);
        }

        public override void BeginFadeOut()
        {
            FadingOut = true;
            startFadeOutTime = Clock.GameClock.DTNow + 35 * 1000000;
            Clock.GameClock.Reset();
        }

        public override void Update()
        {
            base.Update();

            if (!FadingOut)
                BeginFadeOut();
            if (transparency.Value > 0 && transparency.IsTransitioning == false && Clock.GameClock.DTNow >= startFadeOutTime)
                transparency.GoTo(0, 1, true, TransitionType.Cubic);
            if (FadingOut && transparency.Value == 0)
                Disposed = true;
            transparency.Update();
        }

        public override void Draw()
        {
            base.Draw();

            // draw black background
            Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Drawer.FullScreenRectangle, null, Color.Black * transparency.Value, 0, Vector2.Zero, SpriteEffects.None, 0.99f);
        }
    }
}
