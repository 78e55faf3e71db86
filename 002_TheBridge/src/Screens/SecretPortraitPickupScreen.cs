/*
 * Shows the secret portrait frame with one piece per picked-up wisp and fades in the newest piece,
 * with the game clock paused. The constructor pauses GameClock and starts a fade-in of everything
 * over a duration of 1. Update then drives a timeline measured from creation in GameClock.DTNow
 * ticks, and it unpauses the clock when the screen disposes itself. Draw scales every element by
 * the global fade and only the last piece by the piece fade.
 */
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.WispManagement;
using Microsoft.Xna.Framework;

namespace TheBridge.Screens
{
    class SecretPortraitPickupScreen : GameScreen
    {
        readonly long creationTime;

        readonly tfloat fadingInTransparency;

        readonly tfloat globalTransparency;

        /// <summary>
        /// Count of wisps already picked up. Pieces 0 through this count minus one are drawn, so
        /// with zero wisps only the frame shows.
        /// </summary>
        readonly int wispIndexToFadeIn;

        public SecretPortraitPickupScreen()
            : base(true)
        {
            wispIndexToFadeIn = WispManager.GetNumberOfPickedUpWisps();
            fadingInTransparency = new tfloat(0);
            globalTransparency = new tfloat(0);
            globalTransparency.GoTo(1, 1, true, TransitionType.Cubic);
            creationTime = GameClock.DTNow;

            GameClock.Pause();
        }

        public override void Update()
        {
            base.Update();

            // After 15000000 ticks (1.5 s) the wisp sound plays and the newest piece starts fading
            // in. The value-0 and not-transitioning checks keep this from firing again once the
            // fade has started.
            if (fadingInTransparency.Value == 0 && !fadingInTransparency.IsTransitioning && GameClock.DTNow - creationTime >= 15000000)
            {
                GameWorld.audioManager.PlaySound(false, SoundType.WispPickUp);
                fadingInTransparency.GoTo(1, 1.5f, true, TransitionType.Cubic);
            }

            // At 5 s the whole screen starts fading out over a duration of 1.5. At 6.5 s, once it
            // is fully transparent, the clock is unpaused and the screen is disposed.
            if (globalTransparency.Value == 1 && !globalTransparency.IsTransitioning && GameClock.DTNow - creationTime >= 50000000)
            {
                globalTransparency.GoTo(0, 1.5f, true, TransitionType.Cubic);
            }

            if (globalTransparency.Value == 0 && GameClock.DTNow - creationTime >= 65000000)
            {
                GameClock.Unpause();
                Disposed = true;
            }

            globalTransparency.Update();
            fadingInTransparency.Update();
        }

        public override void Draw()
        {
            Drawer.Draw(
               TextureStatic.Get(ImageType.SecretPortraitFrame, 0),
               Drawer.Center,
               TextureStatic.GetClipRectangle(ImageType.SecretPortraitFrame, 0),
               Color.White * globalTransparency.Value,
               0,
               TextureStatic.GetOrigin(ImageType.SecretPortraitFrame, 0),
               2,
               Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
               0.999949f);

            for (int i = 0; i < wispIndexToFadeIn; i++)
            {
                float transparency = globalTransparency.Value;
                if (i == wispIndexToFadeIn - 1)
                    transparency *= fadingInTransparency.Value;

                Drawer.Draw(
                    TextureStatic.Get(ImageType.SecretPortraitPiece, i),
                    Drawer.Center,
                    TextureStatic.GetClipRectangle(ImageType.SecretPortraitPiece, i),
                    Color.White * transparency,
                    0,
                    TextureStatic.GetOrigin(ImageType.SecretPortraitPiece, i),
                    1,
                    Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                    0.99995f + 0.0000001f * i);
            }
            base.Draw();
        }
    }
}
