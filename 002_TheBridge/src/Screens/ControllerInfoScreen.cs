/*
 * Shows the game's controls and lets a keyboard player rebind them, choosing one of three layouts
 * by input mode: touch, gamepad or keyboard. The constructor builds the text, loads two
 * backgrounds into a private ContentManager and starts a fade-in. Each Update rebuilds the text
 * when the input mode changes, handles leaving, and runs a six-step rebinding sequence fed by
 * GetActiveKey, which reports each new key press once. Once the fade-out reaches zero, Update
 * frees the textures and marks the screen Disposed, after which Draw does nothing.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Storage;
using FarseerPhysics.Common;
#endregion

namespace TheBridge.Screens
{
    /// <summary>
    /// A simple screen that informs players what the controls for the game are.
    /// </summary>
    class ControllerInfoScreen : GameScreen
    {
        /// <summary>
        /// Fog text for the control descriptions; AddWords clears and refills it.
        /// </summary>
        readonly TextFogParticleContainer particles;
        /// <summary>
        /// The "press Enter for custom controls" prompt, drawn only in keyboard mode.
        /// </summary>
        readonly TextFogParticleContainer customControlsParticles;
        /// <summary>
        /// Overall screen opacity, animated toward 1 on open and toward 0 on exit; every draw call
        /// is scaled by it.
        /// </summary>
        readonly tfloat transparency;

        /// <summary>
        /// Owns both background textures so they can be unloaded together when the screen closes.
        /// </summary>
        ContentManager controllerCM;
        Texture2D ControllerInfoBackground;
        Texture2D ControllerScreenBackground;

        /// <summary>
        /// Input mode seen on the last update; a mismatch with the current mode makes Update call
        /// AddWords again.
        /// </summary>
        bool previouslyPluggedIn;
        bool previouslyUsingTouch;

        /// <summary>
        /// Opacity of the custom-controls prompt, eased each update toward 1 when not rebinding and
        /// toward 0 while rebinding.
        /// </summary>
        float customControlsTransparency;

        /// <summary>
        /// Time of the last error sound, used by TryPlayErrorNoise to rate-limit it.
        /// </summary>
        long lastErrorNoiseTime;

        /// <summary>
        /// Rebinding step: 0 means not rebinding, and 1 to 6 select walk left, walk right, rotate
        /// counterclockwise, rotate clockwise, open door, and backtrack in that order.
        /// </summary>
        int customKeySettingIndex;
        /// <summary>
        /// True when the last update found no new key; a key is only accepted just after such an
        /// update.
        /// </summary>
        bool previousFrameContainedNoKey;
        /// <summary>
        /// Start time of the highlighted key's pulse in Draw, reset whenever a step is accepted.
        /// </summary>
        long lastCustomKeypressTime;
        /// <summary>
        /// Keys that are down and have already been reported, or were held when the screen opened.
        /// </summary>
        HashSet<Keys> startingKeys;

        /// <summary>
        /// Constructs a new ControllerScreen.
        /// </summary>
        public ControllerInfoScreen()
            : base(true)
        {
            previouslyUsingTouch = PCIntegrator.IsUsingTouch();
            previouslyPluggedIn = PCIntegrator.IsGamePadConnected();
            particles = new TextFogParticleContainer(0f, 0.99995f);
            AddWords();
            customControlsParticles = new TextFogParticleContainer(0f, 0.99995f);
            // The last argument is true only for four particular language indices.
            customControlsParticles.AddCenteredMultitext(
                StringManager.GetPressKeywordHackInToContinue(),
                StringManager.GetString(Phrase.CustomControls), 0.3f,
                true, new Vector2(960, 400), Keys.Enter, 0.5f, 0f, 1f, true, 
                StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 16 || StringManager.CurrentLanguageIndex == 12);
            customControlsTransparency = 1f;
            transparency = new tfloat(0f);

            controllerCM = new ContentManager(GameWorld.SharedContent.ServiceProvider, GameWorld.SharedContent.RootDirectory);
            TextureStatic.AddImage(ImageType.ControllerInfoBackground, controllerCM);
            TextureStatic.AddImage(ImageType.ControllerScreenBackground, controllerCM);
            ControllerInfoBackground = TextureStatic.Get(ImageType.ControllerInfoBackground);
            ControllerScreenBackground = TextureStatic.Get(ImageType.ControllerScreenBackground);
            // Clearing the shared slots leaves this screen as the only holder of the textures,
            // which it disposes and unloads through controllerCM on exit.
            TextureStatic.SingleImages[(int)ImageType.ControllerInfoBackground] = null;
            TextureStatic.SingleImages[(int)ImageType.ControllerScreenBackground] = null;

            lastErrorNoiseTime = 0;

            customKeySettingIndex = 0;
            previousFrameContainedNoKey = false;
            startingKeys = new HashSet<Keys>();
            // Recording keys held at construction stops a key still down from the previous screen
            // (such as Enter) from counting as a new press here.
            foreach (Keys key in Keyboard.GetState().GetPressedKeys())
            {
                if (!startingKeys.Contains(key))
                {
                    startingKeys.Add(key);
                }
            }

            System.GC.Collect();

            GameClock.DTNow = System.DateTime.UtcNow.Ticks;

            // The fade-in starts last, after the clock has been set to the current UTC ticks.
            transparency.GoTo(1f, 1f, true, TransitionType.Cubic);
        }

        /// <summary>
        /// Refills the text for the current input mode; touch takes priority over a connected
        /// gamepad, and the keyboard layout is the fallback.
        /// </summary>
        void AddWords()
        {
            Vector2 offset = Vector2.Zero;
            particles.ClearText();
            if (PCIntegrator.IsUsingTouch())
            {
                particles.AddText(StringManager.GetString(Phrase.Controls), new Vector2(960, 140), 0.35f);

                particles.AddText(StringManager.GetString(Phrase.TouchToWalk), new Vector2(100, 350), 0.3f, false);

                if (PCIntegrator.HasEverTilted && Controller.EnableTilt)
                {
                    particles.AddText(StringManager.GetString(Phrase.LaptopRotate), new Vector2(100, 460), 0.3f, false);
                }
                else
                {
                    particles.AddText(StringManager.GetString(Phrase.TouchRotate), new Vector2(100, 460), 0.3f, false);
                }

                particles.AddText(StringManager.GetString(Phrase.TapToOpenDoor), new Vector2(100, 570), 0.3f, false);

                particles.AddText(StringManager.GetString(Phrase.SwipeToBacktrackAlt), new Vector2(100, 680), 0.3f, false);

                particles.AddText(StringManager.GetString(Phrase.SwipeToGoBack), new Vector2(100, 880), 0.3f, false);
            }
            else if (PCIntegrator.IsGamePadConnected())
            {
                particles.AddText(StringManager.GetString(Phrase.Controls), new Vector2(960, 140), 0.35f);
                // Shifts every gamepad label except the title, so all of them can be moved
                // together against the controller image.
                offset = new Vector2(-185f, 145f);

                particles.AddText(StringManager.GetString(Phrase.Backtrack), new Vector2(1522, 410) + offset, 0.23f, false);

                string[] temp;
                // The phrase is split into two labels at "/" or, failing that, at '・'; it must
                // contain one of them, because temp[1] is read.
                if (StringManager.GetString(Phrase.OpenDoorInvert).Contains("/"))
                {
                    temp = StringManager.GetString(Phrase.OpenDoorInvert).Split('/');
                }
                else
                {
                    temp = StringManager.GetString(Phrase.OpenDoorInvert).Split('・');
                }

                particles.AddText(temp[0].Trim(), new Vector2(1522, 539) + offset, 0.23f, false);
                particles.AddText(temp[1].Trim(), new Vector2(1522, 599) + offset, 0.23f, false);

                particles.AddText(StringManager.GetString(Phrase.Pause), new Vector2(1522, 235) + offset, 0.23f, false);

                particles.AddText(StringManager.GetString(Phrase.RotateGravity), new Vector2(1005, 122) + offset, 0.23f);

                // Right-aligns "Walk" so its text ends at x = 510 (before the offset): the
                // measured width times 0.23 times 4 is subtracted from 510.
                particles.AddText(StringManager.GetString(Phrase.Walk), new Vector2(510 - 0.23f * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.Walk)).X * 4f, 470) + offset, 0.23f, false);
            }
            else
            {
                particles.AddText(StringManager.GetString(Phrase.Controls), new Vector2(960, 140), 0.35f);

                particles.AddText(StringManager.GetString(Phrase.ControllerRecommended), new Vector2(960, 300), 0.3f);

                // The keyboard labels at y 550, 660, 770 and 880 line up with the key icons Draw
                // places at the same heights.
                particles.AddText(StringManager.GetString(Phrase.Walk), new Vector2(835, 550), 0.3f, false);

                particles.AddText(StringManager.GetString(Phrase.RotateGravity), new Vector2(835, 660), 0.3f, false);

                particles.AddText(StringManager.GetString(Phrase.OpenDoorInvert), new Vector2(835, 770), 0.3f, false);

                particles.AddText(StringManager.GetString(Phrase.Backtrack), new Vector2(835, 880), 0.3f, false);
            }
        }

        /// <summary>
        /// Returns one key that became pressed since the last call, or Keys.None, and records it so
        /// it is not reported again while held.
        /// </summary>
        Keys GetActiveKey()
        {
            Keys[] keys = Keyboard.GetState().GetPressedKeys();
            bool changed = false;
            // Drops keys that have been released; the loop restarts after each removal because a
            // HashSet cannot change during its own foreach.
            do
            {
                changed = false;
                foreach (Keys key in startingKeys)
                {
                    bool exists = false;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (keys[i] == key)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        startingKeys.Remove(key);
                        changed = true;
                        break;
                    }
                }
            }
            while (changed);
            // Only the first new key is returned; any other new key pressed in the same frame is
            // found on the next call.
            for (int i = 0; i < keys.Length; i++)
            {
                if (!startingKeys.Contains(keys[i]))
                {
                    startingKeys.Add(keys[i]);
                    return keys[i];
                }
            }
            return Keys.None;
        }

        /// <summary>
        /// Plays the door-error sound, but not again until more than 8000000 clock units have
        /// passed since the last one.
        /// </summary>
        void TryPlayErrorNoise()
        {
            if (GameClock.DTNow - lastErrorNoiseTime > 8000000) // 0.8 sec
            {
                GameWorld.audioManager.PlaySound(false, SoundType.DoorError, 0.25f);
                lastErrorNoiseTime = GameClock.DTNow;
            }
        }

        /// <summary>
        /// Responds to user input and playing media.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The game clock is paused on every update while this screen is active.
            GameClock.Pause();

            if (previouslyUsingTouch != PCIntegrator.IsUsingTouch() || previouslyPluggedIn != PCIntegrator.IsGamePadConnected())
            {
                previouslyUsingTouch = PCIntegrator.IsUsingTouch();
                previouslyPluggedIn = PCIntegrator.IsGamePadConnected();
                AddWords();
            }

            // Leaving is not possible during rebinding; BeginFadeOut also refuses while
            // customKeySettingIndex is above 0.
            if (customKeySettingIndex == 0 && !FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack)
                    || GameWorld.controller.ContainsAsBool(ActionType.Pause)
                    || GameWorld.controller.ContainsAsBool(ActionType.Select))
                {
                    // While Enter is held, the actions are ignored, because Enter starts rebinding
                    // below.
                    if (!Keyboard.GetState().IsKeyDown(Keys.Enter))
                    {
                        BeginFadeOut();
                        // Pause closes only this screen, while GoBack or Select also opens a menu:
                        // PauseScreen on the show floor, PauseOptionsScreen otherwise.
                        if (GameWorld.controller.ContainsAsBool(ActionType.GoBack)
                            || GameWorld.controller.ContainsAsBool(ActionType.Select))
                        {
                            if (GameWorld.IsForShowFloor)
                            {
                                GameWorld.screens.Play(new PauseScreen());
                            }
                            else
                            {
                                GameWorld.screens.Play(new PauseOptionsScreen());
                            }
                        }
                    }
                }
            }

            // This check runs before transparency.Update, so it sees the previous update's value;
            // after it, Draw returns at once because the textures are null.
            if (FadingOut && transparency.Value == 0)
            {
                ControllerInfoBackground.Dispose();
                ControllerInfoBackground = null;
                ControllerScreenBackground.Dispose();
                ControllerScreenBackground = null;
                controllerCM.Unload();
                controllerCM = null;
                System.GC.Collect();
                Disposed = true;
            }

            transparency.Update();

            if (customKeySettingIndex == 0)
            {
                customControlsTransparency = MathHelper.Lerp(customControlsTransparency, 1f, 0.1f);
            }
            else
            {
                customControlsTransparency = MathHelper.Lerp(customControlsTransparency, 0f, 0.1f);
            }

            // Everything below is rebinding; with no new key, the method ends here and marks the
            // frame as keyless.
            Keys currentKey = GetActiveKey();
            if (currentKey == Keys.None)
            {
                previousFrameContainedNoKey = true;
                return;
            }
            // Requiring a keyless frame first means that after a key is accepted, a second key
            // pressed in the next frame is ignored.
            if (previousFrameContainedNoKey)
            {
                // Enter when idle, or Escape during rebinding, resets all six bindings to A, D,
                // Left, Right, W and Space; Enter then starts at step 1, and Escape returns to
                // idle with those defaults.
                if ((customKeySettingIndex == 0 && currentKey == Keys.Enter) || (currentKey == Keys.Escape && customKeySettingIndex > 0))
                {
                    lastCustomKeypressTime = GameClock.DTNow;

                    Controller.CustomWalkLeft = Keys.A;
                    Controller.CustomWalkRight = Keys.D;
                    Controller.CustomRotateCounterClockwise = Keys.Left;
                    Controller.CustomRotateClockwise = Keys.Right;
                    Controller.CustomOpenDoorAndInvert = Keys.W;
                    Controller.CustomBacktrack = Keys.Space;

                    if(currentKey == Keys.Escape)
                    {
                        customKeySettingIndex = 0;
                    }
                    else
                    {
                        customKeySettingIndex = 1;
                    }
                }
                else if (customKeySettingIndex > 0)
                {
                    // Each step rejects a forbidden key, or one already bound in an earlier step,
                    // with the rate-limited error sound and stays on the same step; otherwise it
                    // stores the key and moves on. For example, pressing A at step 2 after binding
                    // A to walk left is refused.
                    switch (customKeySettingIndex)
                    {
                        case 1:
                            if (PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            Controller.CustomWalkLeft = currentKey;
                            lastCustomKeypressTime = GameClock.DTNow;
                            customKeySettingIndex = 2;
                            break;
                        case 2:
                            if (Controller.CustomWalkLeft == currentKey || PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            Controller.CustomWalkRight = currentKey;
                            lastCustomKeypressTime = GameClock.DTNow;
                            customKeySettingIndex = 3;
                            break;
                        case 3:
                            if (Controller.CustomWalkLeft == currentKey || Controller.CustomWalkRight == currentKey || PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            Controller.CustomRotateCounterClockwise = currentKey;
                            lastCustomKeypressTime = GameClock.DTNow;
                            customKeySettingIndex = 4;
                            break;
                        case 4:
                            if (Controller.CustomWalkLeft == currentKey || Controller.CustomWalkRight == currentKey || Controller.CustomRotateCounterClockwise == currentKey || PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            Controller.CustomRotateClockwise = currentKey;
                            lastCustomKeypressTime = GameClock.DTNow;
                            customKeySettingIndex = 5;
                            break;
                        case 5:
                            if (Controller.CustomWalkLeft == currentKey || Controller.CustomWalkRight == currentKey || Controller.CustomRotateCounterClockwise == currentKey || Controller.CustomRotateClockwise == currentKey || PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            Controller.CustomOpenDoorAndInvert = currentKey;
                            lastCustomKeypressTime = GameClock.DTNow;
                            customKeySettingIndex = 6;
                            break;
                        case 6:
                            if (Controller.CustomWalkLeft == currentKey || Controller.CustomWalkRight == currentKey || Controller.CustomRotateCounterClockwise == currentKey || Controller.CustomRotateClockwise == currentKey || Controller.CustomOpenDoorAndInvert == currentKey || PCIntegrator.IsForbiddenCustomKey(currentKey))
                            {
                                TryPlayErrorNoise();
                                break;
                            }
                            // The final step returns to idle and does not reset
                            // lastCustomKeypressTime.
                            Controller.CustomBacktrack = currentKey;
                            customKeySettingIndex = 0;
                            break;
                        default:
                            break;
                    }
                }
            }
            previousFrameContainedNoKey = false;
        }

        /// <summary>
        /// Gracefully fades the screen out before exiting.
        /// </summary>
        public override void BeginFadeOut()
        {
            // Returning here means GoBack, Pause or Select cannot close the screen during
            // rebinding.
            if (customKeySettingIndex > 0) // Don't exit
            {
                return;
            }
            FadingOut = true;
            transparency.GoTo(0f, 0.7f, true, TransitionType.Cubic);
            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);
        }

        /// <summary>
        /// Draws all of the visual elements.
        /// </summary>
        public override void Draw()
        {
            // After disposal, the textures are null and must not be drawn.
            if (Disposed)
            {
                return;
            }
            base.Draw();

            particles.Draw(transparency.Value);

            // Touch mode draws only the text. Gamepad mode adds the controller image, and keyboard
            // mode adds the key icons and the custom-controls prompt.
            if (!PCIntegrator.IsUsingTouch())
            {
                if (PCIntegrator.IsGamePadConnected())
                {
                    Drawer.Draw(ControllerInfoBackground, Drawer.Center, TextureStatic.GetClipRectangle(ImageType.ControllerInfoBackground, 0), Color.White * transparency.Value, 0f,
                        TextureStatic.GetOrigin(ImageType.ControllerInfoBackground, 0), 1f, SpriteEffects.None, 0.99995f);
                }
                else
                {
                    // The sine term puts alpha between 0 and 0.1, so the key for the current step
                    // pulses in scale between 0.45 and 0.55; the phase starts from
                    // lastCustomKeypressTime.
                    float alpha = 0.05f * (1f + (float)System.Math.Sin((GameClock.DTNow - lastCustomKeypressTime) * 0.000001f));

                    PCIntegrator.DrawAKey(new Vector2(530, 550), transparency.Value, 0f, 0.45f + (customKeySettingIndex == 1 ? alpha : 0f), SpriteEffects.None, 1f);
                    PCIntegrator.DrawDKey(new Vector2(720, 550), transparency.Value, 0f, 0.45f + (customKeySettingIndex == 2 ? alpha : 0f), SpriteEffects.None, 1f);
                    PCIntegrator.DrawLeftArrowKey(new Vector2(530, 660), transparency.Value, 0f, 0.45f + (customKeySettingIndex == 3 ? alpha : 0f), SpriteEffects.None, 1f);
                    PCIntegrator.DrawRightArrowKey(new Vector2(720, 660), transparency.Value, 0f, 0.45f + (customKeySettingIndex == 4 ? alpha : 0f), SpriteEffects.None, 1f);
                    PCIntegrator.DrawWKey(new Vector2(625, 770), transparency.Value, 0f, 0.45f + (customKeySettingIndex == 5 ? alpha : 0f), SpriteEffects.None, 1f);
                    PCIntegrator.DrawSpaceKey(new Vector2(625, 880), transparency.Value, 0f,  0.45f + (customKeySettingIndex == 6 ? alpha : 0f), SpriteEffects.None, 1f);

                    customControlsParticles.Draw(customControlsTransparency * transparency.Value);
                }
            }

            // The grey background sits at depth 0.99994, next to the 0.99995 used for the text
            // particles and the controller image.
            Drawer.Draw(ControllerScreenBackground, Drawer.SlightlyBufferedRectangle, null, Color.Gray * transparency.Value, 0f, Vector2.Zero, SpriteEffects.None, 0.99994f);
        }
    }
}
