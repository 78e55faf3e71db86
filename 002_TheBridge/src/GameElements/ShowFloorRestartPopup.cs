/*
 * Shows a hold-to-reset popup after a stretch without input, and wipes progress and returns to the
 * start screen when Back or P is held long enough. Update tracks three DTNow timestamps: the last
 * input, the start of the current hold, and the end of a cooldown after each reset. A completed
 * hold starts a GaussianSmoothing fade-out, and the reset runs on a later Update once that fade is
 * halfway. Draw scales the popup by both its own transparency and the screen darkness.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Awards;
using TheBridge.Clock;
using TheBridge.Input;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.Screens;
using TheBridge.Storage;
using TheBridge.WispManagement;

namespace TheBridge.GameElements
{
    internal static class ShowFloorRestartPopup
    {
        /// <summary>
        /// Initialised from DTNow when the type is first used, so the idle timer starts counting
        /// from then.
        /// </summary>
        public static long lastKeyPressTime = GameClock.DTNow;
        /// <summary>
        /// Moved to now on every update without the reset button, so hold time only builds up while
        /// the button is held continuously.
        /// </summary>
        public static long firstBackPressTime = GameClock.DTNow;
        /// <summary>
        /// End of the cooldown after a full reset. Holds before this time make no progress.
        /// </summary>
        public static long nextPossibleResetTime = GameClock.DTNow;

        /// <summary>
        /// With this value the popup starts fading in 400000000 DTNow units after the last input.
        /// </summary>
        public const long TimeBeforePopup = (long) (0.4*1000000000);

        public const float HoldTime = 18000000;
        public const long TimeBetweenResets = (long) (0.24*1000000000);

        public static tfloat transparency = new tfloat(0);

        private static bool hasQueueReset = false;

        public static void Update()
        {
            // Any input, or a sleeping player, pushes the popup back. The Back/P check below runs
            // afterwards and can override this.
            if (GameWorld.controller.ContainsAnyKey() || GameWorld.player.state == PlayerState.Sleeping)
                lastKeyPressTime = GameClock.DTNow;

            if (GamePad.GetState(GameWorld.controller.playerIndex).IsButtonDown(Buttons.Back) || Keyboard.GetState().IsKeyDown(Keys.P))
            {
                if (GameClock.DTNow >= nextPossibleResetTime)
                {
                    // Setting this to zero makes the idle condition true at once, so holding the
                    // button shows the popup immediately.
                    lastKeyPressTime = 0;
                }
                else
                {
                    // During the cooldown the hold start keeps moving with the clock, so
                    // GetPercentageHeldDown stays at 0.
                    firstBackPressTime = GameClock.DTNow;
                }
            }
            else
            {
                firstBackPressTime = GameClock.DTNow;
            }

            if (!hasQueueReset)
            {
                if (GameClock.DTNow >= lastKeyPressTime + TimeBeforePopup)
                {
                    // A fade only starts from a resting endpoint, so a fade-in has to finish
                    // before a fade-out can begin, and the other way round.
                    if (!transparency.IsTransitioning && transparency.Value == 0)
                        transparency.GoTo(1, 1, true, TransitionType.Cubic);
                }
                else
                {
                    if (!transparency.IsTransitioning && transparency.Value == 1)
                        transparency.GoTo(0, 1, true, TransitionType.Cubic);
                }

                transparency.Update();

                // Once the hold is full, the popup is pinned visible and a fade-out of length 2
                // starts. This whole block is skipped until the queued reset completes.
                if (GetPercentageHeldDown() >= 1)
                {
                    hasQueueReset = true;
                    transparency.Set(1);
                    GaussianSmoothing.SetFadeOut(2);
                }
            }

            // The queued reset waits until the screen fade is halfway.
            if (hasQueueReset && GaussianSmoothing.IsHalfway())
            {
                hasQueueReset = false;
                lastKeyPressTime = GameClock.DTNow;
                transparency.Set(0);

                // If NumPad7 or B on player one is held at this moment, the level times are
                // replaced from a fixed string and saved, with none of the other reset steps and
                // no screen change.
                if (Keyboard.GetState().IsKeyDown(Keys.NumPad7) || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.B))
                {
                    LevelTimesManager.MakeFromString("1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1;1,1,1");
                    GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
                }
                else
                {
                    // Clears saved times, awards, wisps, hub portrait transparencies and levels.
                    // It also undoes screen mirroring and, when a hub screen is present, body
                    // inversion.
                    LevelTimesManager.Reset();
                    GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
                    AwardManager.ResetAllAwards();
                    WispManager.ClearWisps();
                    WispManager.SecretPortraitPieceHubWorldTransparencies = null;
                    WispManager.InitiallizeSecretPortraitPieceHubWorldTransparencies();
                    LevelManager.Reset();
                    Drawer.MirrorScreen = false;

                    if (GameWorld.player != null && GameWorld.player.body != null && GameWorld.screens.ContainsHub())
                        GameWorld.player.body.Inverted = false;

                    // Every current screen is marked disposed before the new StartScreen is
                    // played.
                    for (int i = 0; i < GameWorld.screens.Count; ++i)
                        GameWorld.screens[i].Disposed = true;

                    // Only this path sets the cooldown.
                    nextPossibleResetTime = GameClock.DTNow + TimeBetweenResets;

                    GameWorld.screens.Play(new StartScreen());
                }
            }
        }

        /// <summary>
        /// The first 1000000 units of a hold count for nothing, and progress then fills over
        /// HoldTime. A hold of 10000000 units gives 9000000 / 18000000 = 0.5, and progress is full
        /// at 19000000.
        /// </summary>
        public static float GetPercentageHeldDown()
        {
            return MathHelper.Clamp((GameClock.DTNow - firstBackPressTime - 1000000)/HoldTime, 0, 1);
        }

        public static void Draw()
        {
            // Cubing the darkness ratio makes the popup fade faster than the screen: a ratio of
            // 0.5 leaves 0.125 of its opacity.
            float screenBlackness = GaussianSmoothing.GetDarkness()/255;

            float transparency = ShowFloorRestartPopup.transparency.Value*screenBlackness*screenBlackness*screenBlackness;

            Drawer.Draw(TextureStatic.Get(ImageType.AwardBackground), new Vector2(960, 1000), TextureStatic.GetClipRectangle(ImageType.AwardBackground, 0), Color.White*transparency, 0, TextureStatic.GetOrigin(ImageType.AwardBackground, 0), 1.5f, SpriteEffects.None, .9998f);
            // The progress bar is a black strip whose horizontal scale grows from 0 to 100 as the
            // hold fills.
            Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), new Vector2(-10, 905), null, Color.Black * transparency, 0, Vector2.Zero, new Vector2(100 * GetPercentageHeldDown(), 10), SpriteEffects.None, .99985f);

            string text = "Hold     to reset the demo.";

            // The spaced text is used with a gamepad, where the controller symbol "#" is drawn
            // separately. Otherwise the text names P.
            if (!PCIntegrator.IsGamePadConnected()) text = "Hold P to reset the demo.";

            Drawer.DrawStringBoldOutlined(text, new Vector2(960, 1010), Color.White * transparency, 0f, Drawer.fontBold.MeasureString(text)/2, Vector2.One*.6f, SpriteEffects.None, .9999f);

            if (PCIntegrator.IsGamePadConnected())
            {
                Drawer.DrawControllerSymbol("#", new Vector2(550, 1200), Color.White*transparency, 0f, Drawer.fontBold.MeasureString("#")/2f, Vector2.One * 2, SpriteEffects.None, .9999f);
            }

            // p cycles through [0, 1) every 10000000 Now units. p*(1-p)^3 peaks at p = 0.25 with
            // 0.10546875, and multiplying by 9.481482 lifts that peak to about 1. The arrows
            // therefore ease out up to 20 pixels and then snap back.
            float positionPercentage = (GameClock.Now/(10*1000000f))%1;

            float temp = (1 - positionPercentage);
            temp = temp*temp*temp;
            positionPercentage *= temp*9.481482f;
            positionPercentage *= 20;

            // The two arrows move inwards from x = 100 and x = 1820, the second one flipped.
            Drawer.Draw(TextureStatic.Get(ImageType.Arrow), new Vector2(100 + positionPercentage, 990), TextureStatic.GetClipRectangle(ImageType.Arrow, 0), Color.White*transparency, 0, TextureStatic.GetOrigin(ImageType.Arrow, 0), 1, SpriteEffects.None, .9999f);
            Drawer.Draw(TextureStatic.Get(ImageType.Arrow), new Vector2(1820 - positionPercentage, 990), TextureStatic.GetClipRectangle(ImageType.Arrow, 0), Color.White * transparency, 0, TextureStatic.GetOrigin(ImageType.Arrow, 0), 1, SpriteEffects.FlipHorizontally, .9999f);
        }
    }
}
