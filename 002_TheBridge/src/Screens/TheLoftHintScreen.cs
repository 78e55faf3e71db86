/*
 * Shows a pause hint in fog text near the top of the screen for a limited time after it opens,
 * then fades it away. Its fade is a plain per-update value rather than a tfloat. The value grows
 * while the time limit holds, no pause has ever happened and BeginFadeOut has not been called, and
 * shrinks otherwise until the screen disposes itself. Draw picks the touch, gamepad or keyboard
 * version each frame.
 */
using System;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Menus;
using TheBridge.Menus.MenuDelegates;
using TheBridge.Particles;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace TheBridge.Screens
{
    class TheLoftHintScreen : GameScreen
    {
        private const float FogScale = 0.54545456f;

        private const float Scale = 0.36f;

        readonly TextFogParticleContainer keyboardParticles;
        readonly TextFogParticleContainer controllerParticles;
        readonly TextFogParticleContainer touchParticles;

        readonly long startTime;
        /// <summary>
        /// Set by BeginFadeOut, which this screen overrides to only start the fade-away, leaving
        /// FadingOut untouched.
        /// </summary>
        bool killRightAway;

        float transparency;

        public TheLoftHintScreen()
            : base(false)
        {
            // FadingOut is true from the start, and this screen's own fade is driven by
            // transparency instead.
            FadingOut = true;
            startTime = GameClock.Now;

            transparency = 0;

            killRightAway = false;

            keyboardParticles = new TextFogParticleContainer(FogScale);
            controllerParticles = new TextFogParticleContainer(FogScale);
            touchParticles = new TextFogParticleContainer(FogScale);


            // All three hint variants are built up front, so Draw only has to choose one per
            // frame.
            keyboardParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(),
                StringManager.GetString(Phrase.PressToPause), Scale, true, new Vector2(960, 140), Keys.Escape, 0.73332f, -30, 1.0f,
                true, StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 14
                || StringManager.CurrentLanguageIndex == 16 || StringManager.CurrentLanguageIndex == 12);

            controllerParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(),
                StringManager.GetString(Phrase.PressToPause), Scale, true, new Vector2(960, 140), "%", 1.33308f, 20, 1.0f,
                true, StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 14
                || StringManager.CurrentLanguageIndex == 16 || StringManager.CurrentLanguageIndex == 12);

            touchParticles.AddText(StringManager.GetString(Phrase.TapToPause), new Vector2(960, 140), Scale);
        }

        public override void BeginFadeOut()
        {
            killRightAway = true;
        }

        public override void Update()
        {
            base.Update();

            if (GameClock.Now - startTime < 80000000L && !GameWorld.screens.HasEverPaused && !killRightAway)
            {
                // Grows geometrically: from 0 it goes to 0.00105, then 0.0021525, each step adding
                // 0.001 and multiplying by 1.05 until clamped at 1.
                transparency = Math.Min(1f, (transparency + 0.001f) * 1.05f);
            }
            else
            {
                // Mirror of the fade-in, so from 1 it drops to about 0.9514. The 0.001 subtraction
                // makes it reach exactly 0 rather than only approaching it, which triggers
                // disposal.
                transparency = Math.Max(0f, transparency / 1.05f - 0.001f);
                if (transparency == 0f)
                    Disposed = true;
            }
        }

        public override void Draw()
        {
            base.Draw();

            // The hint dims as the pause screen's cover fades in and vanishes when that cover is
            // fully opaque.
            float g = transparency * (1f - GameWorld.screens.PauseScreenCoverupTransparency);

            if (PCIntegrator.IsUsingTouch())
            {
                touchParticles.Draw(g);
            }
            else if (PCIntegrator.IsGamePadConnected())
            {
                controllerParticles.Draw(g);
            }
            else
            {
                keyboardParticles.Draw(g);
            }
        }
    }
}
