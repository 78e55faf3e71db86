/*
 * Shows the achievements list as a scrollable screen with a fogged "won of total" header above it.
 * The constructor builds one AwardNotification per award, counts the won ones and sets the scroll
 * limit and clip window. Update keeps the header count current, handles exit input and the fade,
 * and eases a scroll offset toward a target driven by keys, gamepad, page buttons and touch. Draw
 * renders the header unclipped, then swaps to a clipped viewport for the award rows and the
 * portrait, and restores the viewport at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using TheBridge.Audio.Enums;
using TheBridge.Awards;
using TheBridge.GameElements;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Mathematics;
using TheBridge.Clock;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.WispManagement;

namespace TheBridge.Screens
{
    class AwardsScreen : GameScreen
    {
        private const float Scale = 0.36f;
        private const float FogScale = 0.54545456f;
        /// <summary>
        /// Vertical distance between award rows; yClamp uses the same step, so both must change
        /// together.
        /// </summary>
        private const float Spacing = 135f;
        /// <summary>
        /// Viewport that clips the scrolling rows so they vanish under the header text instead of
        /// drawing over it.
        /// </summary>
        private readonly Viewport clipWindow;
        private readonly List<AwardNotification> notifications;
        private readonly TextFogParticleContainer particles;
        /// <summary>
        /// Fade value for the whole screen; reaching 0 while exiting is what disposes the screen.
        /// </summary>
        private readonly tfloat transparency;
        /// <summary>
        /// Most negative scroll offset allowed, so the list stops after its last row and the
        /// portrait.
        /// </summary>
        private readonly float yClamp;
        /// <summary>
        /// Set when the exit came from GoBack or Select; a Pause exit leaves it false and reopens
        /// nothing.
        /// </summary>
        private bool addPauseScreen;
        private bool isExiting;
        private long nextSaveCheckTime;
        /// <summary>
        /// Holds the won count, not the total, and is compared with each recount to decide whether
        /// the header text is rebuilt.
        /// </summary>
        private int previousTotalValue;
        /// <summary>
        /// Whether a page input was held last update, so each page jump fires once per press.
        /// </summary>
        private bool previousContainedPage;
        /// <summary>
        /// yOffset is the drawn scroll position; yTarget is where input wants it, and yOffset eases
        /// toward it.
        /// </summary>
        private float yOffset;
        private float yTarget;

        public AwardsScreen()
            : base(true)
        {
            this.nextSaveCheckTime = (long)0;
            int totalValue = 0;
            int wonValue = 0;

            this.notifications = new List<AwardNotification>();
            // Award types start at 1, and type i matches AwardManager.Awards[i - 1], as the lookup
            // in Draw also assumes.
            for (int i = 1; i <= AwardManager.Awards.Length; i++)
            {
                AwardNotification item = new AwardNotification();

                item.Reset();
                item.Start((AwardType)i);
                item.offset.Set(0.9f);

                this.notifications.Add(item);

                // Every award counts as 1, so the header shows plain counts.
                int awardValue = 1;
                totalValue += awardValue;

                if (AwardManager.Awards[i - 1].hasWonAward)
                {
                    wonValue += awardValue;
                }
            }
            // Seeding with the current won count means a later recount rebuilds the header only
            // when an award was won meanwhile.
            this.previousTotalValue = wonValue;
            string text = StringManager.GetString(Phrase.Achievements) + ": " + wonValue.ToString() + " " + StringManager.GetString(Phrase.Of) + " " + totalValue.ToString();
            this.particles = new TextFogParticleContainer(FogScale, 0.99995f, 0.99994f);
            this.particles.AddText(text, new Vector2(960f, 150f), Scale);
            this.isExiting = false;
            this.addPauseScreen = false;
            this.transparency = new tfloat(0f);
            this.transparency.GoTo(1f, 1f, true, TransitionType.Cubic);
            this.yOffset = 0f;
            this.yTarget = 0f;
            // With 12 awards this gives -920 - 0 - 700 = -1620; with 20 it gives -920 - 8 * 135 -
            // 700 = -2700, one Spacing further per extra award.
            this.yClamp = -920f - (float)(AwardManager.Awards.Length - 12) * Spacing - 700f;
            this.previousContainedPage = false;
            this.clipWindow = default(Viewport);
            // The clip starts one pixel in and is two pixels narrower, keeping a one-pixel margin
            // on each side.
            this.clipWindow.X = 1;
            this.clipWindow.Width = GameWorld.graphics.Viewport.Width - 2;
            // The top edge sits below the header, scaled by the screen ratio and shifted by the
            // widescreen offset; the height runs to the bottom of the screen.
            this.clipWindow.Y = (int)(300f * Drawer.ScreenRatio + Drawer.GetWideScreenOffset(true).Y);
            this.clipWindow.Height = GameWorld.graphics.Viewport.Height - this.clipWindow.Y;
            GC.Collect();
        }

        public override void BeginFadeOut()
        {
            // Only the flag and the fade start here; Update disposes the screen once transparency
            // reaches 0.
            this.isExiting = true;
            this.transparency.GoTo(0f, 0.35f, true, TransitionType.Cubic);
            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);
        }

        public override void Update()
        {
            base.Update();
            GameClock.Pause();
            // The recount runs at most once per 15000000 units of GameClock.DTNow; the field
            // starts at 0, so the first Update recounts at once.
            if (this.nextSaveCheckTime < GameClock.DTNow)
            {
                this.nextSaveCheckTime = GameClock.DTNow + (long)15000000;
                int totalValue = 0;
                int wonValue = 0;

                for (int i = 0; i < AwardManager.Awards.Length; i++)
                {
                    int awardValue = 1;
                    totalValue += awardValue;

                    if (AwardManager.Awards[i].hasWonAward)
                    {
                        wonValue += awardValue;
                    }
                }

                if (this.previousTotalValue != wonValue)
                {
                    this.previousTotalValue = wonValue;
                    string text = StringManager.GetString(Phrase.Achievements) + ":  " + wonValue.ToString() + " / " + totalValue.ToString();
                    this.particles.ClearText();
                    this.particles.AddText(text, new Vector2(960f, 150f), Scale);
                }
            }

            if (!this.isExiting)
            {
                // Any of GoBack, Pause or Select starts the fade, but only GoBack or Select opens
                // the pause screen afterwards.
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Pause) || GameWorld.controller.ContainsAsBool(ActionType.Select))
                {
                    this.BeginFadeOut();
                    if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Select))
                    {
                        this.addPauseScreen = true;
                    }
                }
            }
            // The pause screen is queued before this one is marked disposed, so the two swap when
            // the fade ends.
            if (this.isExiting && this.transparency.Value == 0f)
            {
                if (this.addPauseScreen)
                {
                    GameWorld.screens.Play(new PauseScreen());
                }
                base.Disposed = true;
            }

            // Moves the offset 5% of the way to the target each update, e.g. target -100 from 0
            // gives -5, then -9.75, and so on.
            this.yOffset = 0.05f * this.yTarget + 0.95f * this.yOffset;

            if (!this.isExiting)
            {
                float scrollInput = 0f;
                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.W) || Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.Up))
                {
                    scrollInput -= 1f;
                }
                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.S) || Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.Down))
                {
                    scrollInput += 1f;
                }
                // Both thumbsticks add to the same input; their Y is subtracted because stick up
                // is positive while up should scroll toward 0.
                if (PCIntegrator.IsGamePadConnected())
                {
                    scrollInput -= GamePad.GetState(GameWorld.controller.playerIndex).ThumbSticks.Left.Y;
                    scrollInput -= GamePad.GetState(GameWorld.controller.playerIndex).ThumbSticks.Right.Y;
                    if (GamePad.GetState(GameWorld.controller.playerIndex).IsButtonDown(Buttons.DPadUp))
                    {
                        scrollInput -= 1f;
                    }
                    if (GamePad.GetState(GameWorld.controller.playerIndex).IsButtonDown(Buttons.DPadDown))
                    {
                        scrollInput += 1f;
                    }
                }
                // Dead zone: small stick drift below 0.15 is dropped, while key and D-pad input of
                // 1 always passes.
                if (Math.Abs(scrollInput) < 0.15f)
                {
                    scrollInput = 0f;
                }
                // Full input of 1 moves the target by 6 per update; down gives a negative target,
                // which moves the rows up to reveal lower ones.
                this.yTarget += -6f * MathHelper.Clamp(scrollInput, -1f, 1f);

                bool pageHeld = false;
                if (!PCIntegrator.IsUsingTouch())
                {
                    // With a mirrored screen PageUp and PageDown swap roles, and the jump sign
                    // flips below, so the list still moves the same way on screen.
                    if ((!Drawer.MirrorScreen ? Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.PageDown) : Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.PageUp)) || GameWorld.controller.Contains(ActionType.RightTrigger) > 0.3f)
                    {
                        // The jump of 780 fires only on the first update of a press; holding the
                        // key or trigger does nothing more.
                        if (!this.previousContainedPage)
                        {
                            this.yTarget -= (float)(780 * (Drawer.MirrorScreen ? -1 : 1));
                        }
                        pageHeld = true;
                    }
                    if ((!Drawer.MirrorScreen ? Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.PageUp) : Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.PageDown)) || GameWorld.controller.Contains(ActionType.LeftTrigger) > 0.3f)
                    {
                        if (!this.previousContainedPage)
                        {
                            this.yTarget += (float)(780 * (Drawer.MirrorScreen ? -1 : 1));
                        }
                        pageHeld = true;
                    }
                }
                // When touch is in use this always resets to false, since both page checks are
                // skipped.
                this.previousContainedPage = pageHeld;
            }

            // The offset is clamped before the target is updated, so this update's input only
            // shows from the next update on.
            this.yOffset = MathHelper.Clamp(this.yOffset, this.yClamp, 0f);
            float touchScroll = GameWorld.controller.TouchManager.GetVerticalScroll() * 2f;
            // Squaring keeps the sign but speeds up fast swipes, e.g. a raw scroll of 5 becomes
            // 10, then 0.02 * 100 = 2 subtracted from the target.
            touchScroll = 0.02f * touchScroll * touchScroll * (float)Math.Sign(touchScroll);
            this.yTarget -= touchScroll;
            this.yTarget = MathHelper.Clamp(this.yTarget, this.yClamp, 0f);

            this.transparency.Update();
        }

        public override void Draw()
        {
            base.Draw();
            // The header particles draw before the viewport swap, so the clip window never cuts
            // them off.
            this.particles.Draw(this.transparency.Value);
            // The batch must end before the viewport changes and begin again afterwards, so the
            // rows are drawn under the clip.
            GameWorld.spriteBatch.End();
            Viewport viewport = GameWorld.graphics.Viewport;
            GameWorld.graphics.Viewport = this.clipWindow;
            GameWorld.spriteBatch.Begin();
            // Rows start from -836 plus the scroll offset, with the widescreen shift divided by
            // the screen ratio so the start matches the clip window's top.
            Vector2 position = new Vector2(0f, -836f + this.yOffset - Drawer.GetWideScreenOffset(true).Y / Drawer.ScreenRatio);
            for (int i = 0; i < this.notifications.Count; i++)
            {
                AwardNotification notification = this.notifications[i];
                bool hasWon = AwardManager.Awards[(int)notification.awardType - 1].hasWonAward;
                // Awards not yet won draw at half brightness; the won flag is also passed on to
                // the notification.
                notification.Draw(position, hasWon ? Color.White : (Color.White * 0.5f), this.transparency.Value, hasWon);
                // This step must match the Spacing used in yClamp, or scrolling would stop short of
                // the last row or run past it.
                position.Y += Spacing;
            }
            // The portrait sits 670 below the row after the last award, inside the same scrolled
            // and clipped area.
            position.Y += 670f;

            Drawer.Draw(TextureStatic.Get(ImageType.SecretPortraitFrame, 0), Drawer.Center + position, TextureStatic.GetClipRectangle(ImageType.SecretPortraitFrame, 0), Color.White * this.transparency.Value, 0f, TextureStatic.GetOrigin(ImageType.SecretPortraitFrame, 0), 1.73f, SpriteEffects.None, 0.999949f);
            for (int j = 0; j < WispManager.GetNumberOfPickedUpWisps(); j++)
            {
                // One portrait piece is drawn per picked-up wisp, and each piece j gets a depth
                // 1E-07 higher than the one before.
                Drawer.Draw(TextureStatic.Get(ImageType.SecretPortraitPiece, j), Drawer.Center + position, TextureStatic.GetClipRectangle(ImageType.SecretPortraitPiece, j), Color.White * this.transparency.Value, 0f, TextureStatic.GetOrigin(ImageType.SecretPortraitPiece, j), 0.865f, SpriteEffects.None, 0.99995f + 1E-07f * (float)j);
            }

            GameWorld.spriteBatch.End();
            // Restoring the saved viewport before the final Begin leaves later screens drawing to
            // the full screen.
            GameWorld.graphics.Viewport = viewport;
            GameWorld.spriteBatch.Begin();
        }
    }
}
