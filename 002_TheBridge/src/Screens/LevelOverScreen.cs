/*
 * Shows the end-of-level message chosen by the static Scenerio, drawn as fog text particles, and
 * waits for the player to start a backtrack. The constructor stops sounds, pauses the game clock
 * and starts a one-second fade-in. Each Update keeps the clock paused, rebuilds the text when the
 * language or gamepad state changes, and on a new Backtrack press starts TimeBacktracker and fades
 * out. When the fade-out reaches zero, the screen marks itself Disposed. Draw scales all alpha by
 * the fade value and, on touch input, animates a swiping hand hint.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Rendering;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Levels;
using TheBridge.Input;
using TheBridge.Input.Enums;

namespace TheBridge.Screens
{
    class LevelOverScreen : GameScreen
    {
        private const float Scale = 0.36f;
        private const float FogScale = 0.54545456f;
        private const float ScaleBottom = 1.3f;
        /// <summary>
        /// Read by AddText to pick which lines of text to show; it must be set before the screen is
        /// constructed.
        /// </summary>
        public static LevelResetScenerio Scenerio;

        private TextFogParticleContainer particles;
        public static long LastLevelOverScreenCreationTimeDT = 0;

        /// <summary>
        /// Fade value from 0 to 1 that multiplies all drawn alpha; it also decides when the screen
        /// disposes itself.
        /// </summary>
        tfloat transparency;
        /// <summary>
        /// Holds last frame's Backtrack state, so a press is only acted on at the frame where it
        /// starts.
        /// </summary>
        bool previouslyBacktracking;
        bool previouslyHadControllerConnected;
        int previousLanguageIndex;
        long creationDTTime;

        public LevelOverScreen()
            : base(false)
        {
            GameWorld.audioManager.StopAllSounds();

            LastLevelOverScreenCreationTimeDT = GameClock.DTNow;
            // Taken from the current input so that a Backtrack button already held when the screen
            // opens does not fire at once.
            this.previouslyBacktracking = GameWorld.controller.ContainsAsBool(ActionType.Backtrack);
            particles = new TextFogParticleContainer(FogScale);

            transparency = new tfloat(0);
            AddText();

            this.previouslyHadControllerConnected = PCIntegrator.IsGamePadConnected();
            this.previousLanguageIndex = StringManager.CurrentLanguageIndex;
            TimeBacktracker.StartWaiting();

            GameClock.Pause();

            GC.Collect();

            // The clock is reset to the real UTC tick count after the collection. creationDTTime
            // is read just after, so the hand animation in Draw starts at cycle 0.
            GameClock.DTNow = DateTime.UtcNow.Ticks;
            transparency.GoTo(1, 1f, true, TransitionType.Cubic);

            creationDTTime = GameClock.DTNow;
        }

        private void AddText()
        {
            // Cleared first so that rebuilding after a language or gamepad change replaces the
            // text instead of adding to it.
            particles.ClearText();

            if (Scenerio == LevelResetScenerio.DeathBallFallOff)
            {
                particles.AddText(StringManager.GetString(Phrase.AsTheMenaceLeaves), new Vector2(100f, 300f), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.SoTooIAmLeft), new Vector2(400, 390), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.MaroonedOnThisStructure), new Vector2(1920 - Scale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.MaroonedOnThisStructure)).X * 4f - 100f, 480), Scale, false);
                GameWorld.controller.Rumble(false);
                
            }
            else if (Scenerio == LevelResetScenerio.KeyFallOff)
            {
                particles.AddText(StringManager.GetString(Phrase.AsTheKeyLeaves), new Vector2(100f, 300f), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.SoTooIAmLeft), new Vector2(400, 390), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.MaroonedOnThisStructure), new Vector2(1920 - Scale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.MaroonedOnThisStructure)).X * 4f - 100f, 480), Scale, false);
                GameWorld.controller.Rumble(false);
            }
            else if (Scenerio == LevelResetScenerio.PlayerTalkToPlayer)
            {
                particles.AddText(StringManager.GetString(Phrase.AndMyLastMemory), new Vector2(300f, 300f), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.WasThatOfPain), new Vector2(1920 - Scale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.WasThatOfPain)).X * 4f - 300f, 390), Scale, false);
            }
            else if (Scenerio == LevelResetScenerio.PlayerFallOff)
            {
                particles.AddText(StringManager.GetString(Phrase.AndThereIPlumeted), new Vector2(300f, 300f), Scale, false);
                particles.AddText(StringManager.GetString(Phrase.Eternally), new Vector2(1920 - Scale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.Eternally)).X * 4f - 300f, 390), Scale, false);
                GameWorld.controller.Rumble(false);
            }
            else if (Scenerio == LevelResetScenerio.PlayerTouchPlayer)
            {
                particles.AddText(StringManager.GetString(Phrase.MyOwnMindHasMolded), new Vector2(760f, 300f), Scale);
                particles.AddText(StringManager.GetString(Phrase.TheSeedOfMyDownfall), new Vector2(1160, 390), Scale);
                GameWorld.controller.Rumble(false);
            }

            // For language indices 7, 12, 14 and 16, the PressAndHold words go after the button
            // glyph (pressAndHoldPhrase2) instead of before it. The other phrase is left empty.
            string pressAndHoldPhrase = StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 16 ? string.Empty : StringManager.GetString(Phrase.PressAndHold) + " ";
            string pressAndHoldPhrase2 = StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 16 ? " " + StringManager.GetString(Phrase.PressAndHold) : string.Empty;

            // Touch takes priority over a connected gamepad. Otherwise the keyboard's custom
            // backtrack binding is shown.
            if (PCIntegrator.IsUsingTouch())
            {
                particles.AddText(StringManager.GetString(Phrase.SwipeToBacktrack), new Vector2(960, 920), 0.468f);
            }
            else if (PCIntegrator.IsGamePadConnected())
            {
                particles.AddCenteredMultitext(pressAndHoldPhrase, pressAndHoldPhrase2, 0.468f, true, new Vector2(960, 840), ")", 1.7330041f, -5, ScaleBottom);
            }
            else
            {
                particles.AddCenteredMultitext(pressAndHoldPhrase, pressAndHoldPhrase2, 0.468f, true, new Vector2(960, 840), Controller.CustomBacktrack, 0.953316f, -55f, ScaleBottom);
            }
        }

        public override void Update()
        {
            base.Update();

            // Called every frame so the game clock stays paused while this screen is up.
            GameClock.Pause();

            if (PCIntegrator.IsGamePadConnected() != this.previouslyHadControllerConnected || this.previousLanguageIndex != StringManager.CurrentLanguageIndex)
            {
                AddText();
                this.previousLanguageIndex = StringManager.CurrentLanguageIndex;
                this.previouslyHadControllerConnected = PCIntegrator.IsGamePadConnected();
            }

            if (!GameWorld.screens.ContainsNonLevelOverMenu(false))
            {
                if (!FadingOut && GameWorld.controller.ContainsAsBool(ActionType.Backtrack))
                {
                    // On touch, a held Backtrack is accepted without a fresh press. The FadingOut
                    // check above keeps Begin from running twice.
                    if (!previouslyBacktracking || PCIntegrator.IsUsingTouch())
                    {
                        TimeBacktracker.Begin();
                        BeginFadeOut();
                    }
                }
            }

            previouslyBacktracking = GameWorld.controller.ContainsAsBool(ActionType.Backtrack);

            // The check runs before transparency.Update, so Disposed is set on the frame after the
            // fade reaches zero.
            if (FadingOut && transparency.Value == 0)
            {
                Disposed = true;
            }

            transparency.Update();
        }

        public override void BeginFadeOut()
        {
            FadingOut = true;
            transparency.GoTo(0, 0.7f, true, TransitionType.Cubic);
        }

        public override void Draw()
        {
            // A fully opaque pause-screen cover brings the text alpha to 0.
            float transparencyToUse = transparency.Value * (1 - GameWorld.screens.PauseScreenCoverupTransparency);
            particles.Draw(transparencyToUse);

            if (PCIntegrator.IsUsingTouch())
            {
                // The elapsed ticks come from UtcNow ticks of 100 ns, so 6e6 ticks make one
                // radian: 0.6 s, or about 3.77 s per loop.
                float cycle = (GameClock.DTNow - this.creationDTTime) / 6e+6f;
                float cosCycle = (float)Math.Cos((float)cycle);
                // While sin(cycle) <= 0, the hand stays at x = 250. Otherwise x = 1670 -
                // 1420*cos², so x goes from 250 to 1670 at cycle π/2 and back to 250 at π.
                Vector2 handPosition = new Vector2(1670 - (Math.Sin(cycle + (float)Math.PI) >= 0 ? 1420 : (float)(1420f * cosCycle * cosCycle)), 730f);

                float sinCycle = (float)Math.Sin((float)cycle);
                // In the first quadrant both terms clamp to 0, so the rightward move is hidden.
                // The hand shows only during the leftward swipe and while it rests at the left.
                float handTransparencyMultiplier = MathHelper.Clamp(MathHelper.Clamp(-sinCycle * 3, 0, 1) + MathHelper.Clamp(-cosCycle * 3, 0, 1), 0, 1);
                Drawer.Draw(TextureStatic.Get(ImageType.Hand), handPosition, TextureStatic.GetClipRectangle(ImageType.Hand), Color.White * transparencyToUse * handTransparencyMultiplier, 2f * 3.05f, TextureStatic.GetOrigin(ImageType.Hand), 0.5f, SpriteEffects.None, 0.89f);

                // Visible only while sin(cycle) < 0, when the hand rests at the left. The value is
                // used as an alpha factor, not as an offset.
                float fingerprintPositionOffset = MathHelper.Clamp(-sinCycle * 4, 0, 1);
                // Scale runs from 0.1 at cos = -1 to 0.26 at cos = 1.
                float fingerprintScale = 0.1f + (cosCycle + 1) * 0.08f;
                Drawer.Draw(TextureStatic.Get(ImageType.Fingerprint), handPosition + new Vector2(-35f, -90f), TextureStatic.GetClipRectangle(ImageType.Fingerprint), Color.White * transparencyToUse * fingerprintPositionOffset, 0, TextureStatic.GetOrigin(ImageType.Fingerprint), fingerprintScale, SpriteEffects.None, 0.889f);
            }
        }
    }
}
