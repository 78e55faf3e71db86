/*
 * Runs the hold-to-backtrack mode, called once per frame through Update. Update fades a repeating
 * backtrack sound in and out. When the Backtrack action is held and allowed, it starts a backtrack
 * with Begin; once the backtrack has lasted past Minimum and the action is released or disabled,
 * it ends it with ForceEnd. A startTime of -1 means no backtrack. IsActive also clears startTime
 * whenever the top screen forbids backtracking. GameClock reads IsActive and GetBacktrackSpeed to
 * run BacktrackNow backwards. Create must run before Reset, which stops the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Clock
{
    static class TimeBacktracker
    {
        #region Fields and Constants
        public const int MaximumMemorySizeBeforePurge = 65000; //In Byte
        /// <summary>
        /// Ticks of backtracking for the speed ratio to grow by one; see GetBacktrackSpeed.
        /// </summary>
        const float SpeedUpFactor = 28000000; //In ticks.
        /// <summary>
        /// ElapsedTime, which is already scaled by speed, must exceed this before releasing the
        /// action ends a backtrack, so a tap still backtracks for a short while.
        /// </summary>
        const long Minimum = 8000000; //In ticks.

        static float MaximumSpeedUpFactor { get { return 4f; } }

        public static long NextAllowedBacktrackTime;
        public static bool HasInitiallized = false;
        static long startTime;
        static long previousBeginTime;
        /// <summary>
        /// Counts Update calls since IsActive last returned true or since ForceEnd; JustGotDone
        /// reads it.
        /// </summary>
        public static int framesSinceLast = 0;
        static BacktrackEffect effect;
        static SoundEffectInstance sound;
        static long nextMoveSoundPlayTime = 0;
        static float soundVolume = 0f;
        /// <summary>
        /// Set when Backtrack is held during the post-backtrack delay, so a new backtrack needs the
        /// action released and pressed again.
        /// </summary>
        static bool previouslyHeldBacktrack = false;
        /// <summary>
        /// Measured in real time (GameClock.DTNow), so it runs out even while the game clock is
        /// paused.
        /// </summary>
        static long forcedDisabledResumeTime = 0;
        /// <summary>
        /// GameClock.Now at the last frame with an unfinished camera cinematic.
        /// </summary>
        static long lastCinematicsGameClockNow = 0;
        public static bool HasBacktrackedForOver5Seconds = false;
        #endregion

        public static void Create()
        {
            effect = new BacktrackEffect();
            EffectManager.EffectBank.Add(effect);

            NextAllowedBacktrackTime = 0;
        }

        public static void Reset()
        {
            forcedDisabledResumeTime = 0;
            previouslyHeldBacktrack = false;
            startTime = -1;
            previousBeginTime = GameClock.Now;
            HasInitiallized = true;
            framesSinceLast = 0;
            soundVolume = 0;
            lastCinematicsGameClockNow = 0;

            effect.Stop();
            nextMoveSoundPlayTime = 0;

            if (sound != null && !sound.IsDisposed)
                sound.Volume = 0;
        }

        public static float GetBacktrackSpeed()
        {
            if (!IsActive())
                return 1;

            // Measured on GameClock.Now, so paused time does not count toward the ramp.
            long elapsedTime = GameClock.Now - startTime;

            // Ramps from 1.25 to a cap of 5. For example, at 0 ticks (0 + 28M) / 28M = 1, giving
            // 1.25; at 28M ticks the ratio is 2, giving 2.5; from 84M ticks on the ratio is capped
            // at 4, giving 5.
            return 1.25f * Math.Min(MaximumSpeedUpFactor, (elapsedTime + SpeedUpFactor) / SpeedUpFactor);
        }

        public static void ForcedDisabled()
        {
            // 10000000 ticks is one second of real time. IsDisabled stays true until DTNow passes
            // this value.
            forcedDisabledResumeTime = GameClock.DTNow + 10000000;
        }

        public static void StartWaiting()
        {
            if (effect != null)
                effect.StartBlur();
        }

        public static bool IsActive()
        {
            // Calling this has side effects: each true result refreshes previousBeginTime and
            // zeroes framesSinceLast, so JustGotDone stays true until five Update calls after the
            // last active check.
            if (startTime != -1 && GameWorld.screens.HasLevelOnTopWithRegardsToBacktrackingRules())
            {
                previousBeginTime = GameClock.Now;
                framesSinceLast = 0;
                return true;
            }
            else
            {
                startTime = -1;
                return false;
            }
        }

        /// <summary>
        /// Used to prevent momentary spam by removing hands on triggers for example. Scales are being restored as the effect does so. 
        /// So need to prevent fast undo/backtrack to bypass these effects.
        /// </summary>
        /// <returns></returns>
        public static bool JustGotDone()
        {
            // True during the first five Update calls after the backtrack was last seen active or
            // ended.
            if (framesSinceLast < 5) //Delay to prevent spamming.
                return true;
            else
                return false;
        }

        public static void ForceEnd()
        {
            framesSinceLast = 0;
            startTime = -1;
            previousBeginTime = GameClock.Now;

            if (effect != null)
                effect.Stop();

            // Physics values are restored only when a level with a simulator exists and no loading
            // screen is shown; any exception in the restore is swallowed.
            if (GameWorld.player != null && GameWorld.player.level != null && GameWorld.player.level.physicsSimulator != null && GameWorld.screens != null && !GameWorld.screens.ContainsLoadingScreen())
            {
                try
                {
                    GameWorld.player.level.physicsSimulator.RestoreAllFromBacktrackTempValues();

                    LevelBase level = GameWorld.player.level as LevelBase;
                    if (level != null && level.alternatePhysicsSimulator != null)
                        level.alternatePhysicsSimulator.RestoreAllFromBacktrackTempValues();
                }
                catch
                { }
            }
        }

        public static void Begin()
        {
            // No start while the player is in one of these transition states, before
            // NextAllowedBacktrackTime, when the player opts out, under a non-level menu, or
            // during the veil camera override.
            if (GameWorld.player.state == PlayerState.Sleeping || GameWorld.player.state == PlayerState.BeingDrawn || GameWorld.player.state == PlayerState.EnteringDoorway || GameWorld.player.state == PlayerState.FallingOffMap || GameWorld.player.state == PlayerState.WaitingToBeDrawn || GameWorld.player.state == PlayerState.WakingUp || NextAllowedBacktrackTime > GameClock.DTNow || GameWorld.player.DontBacktrack || GameWorld.screens.ContainsNonLevelOverMenu(false) || VeilCameraOverride.IsActive)
                return;

            // A running backtrack is not restarted, so startTime and the speed ramp keep their
            // values.
            if (!IsActive() && !IsDisabled())
            {
                startTime = GameClock.Now;
                previousBeginTime = GameClock.Now;

                if (effect != null)
                    effect.StartBacktrack();
            }
        }

        public static bool IsDisabled()
        {
            return forcedDisabledResumeTime >= GameClock.DTNow;
        }

        public static void Update()
        {
            SetLastCinematicsTime();

            #region Sound
            if (IsActive())
            {
                // Fade-in grows the volume each frame. From 0 it goes to (0 + .02) * 1.06 =
                // 0.0212, then (0.0212 + .02) * 1.06 ≈ 0.0437, and so on, clamped to 1; fade-out
                // subtracts 0.05 and scales by 0.95.
                soundVolume = MathHelper.Clamp((soundVolume + .02f) * 1.06f, 0, 1f);

                // 50000000 ticks is five seconds of game time. Nothing in this class sets the flag
                // back to false.
                if (GameClock.Now - startTime > 50000000)
                    HasBacktrackedForOver5Seconds = true;
            }
            else
                soundVolume = MathHelper.Clamp((soundVolume - 0.05f) * 0.95f, 0, 1f);

            float scaledVolume = soundVolume * GameWorld.audioManager.OnBridgeDynamicSoundMuliplier();

            // The next copy of the sound is played when 85% of the current one has elapsed, so
            // copies overlap. If PlaySound returns null, it tries again one real second later.
            if (GameClock.DTNow >= nextMoveSoundPlayTime && scaledVolume > 0)
            {
                AudioManager.SoundInformation? tick = GameWorld.audioManager.PlaySound(true, SoundType.Backtracking, scaledVolume * 0.35f, 0, 0);

                if (tick != null)
                {
                    nextMoveSoundPlayTime = GameClock.DTNow + (long)(tick.Value.SoundEffect.Duration.Ticks * .85f);
                    sound = tick.Value.SoundEffectInstance;
                }
                else
                    nextMoveSoundPlayTime = GameClock.DTNow + 10000000;
            }

            // Only the most recently started instance follows the volume fade each frame.
            if (sound != null && !sound.IsDisposed)
                sound.Volume = scaledVolume * 0.35f;
            #endregion

            // The sound handling above still runs under menus, so the fade continues there, but
            // input is ignored.
            if (GameWorld.screens.ContainsNonLevelOverMenu(false))
                return;

            if (IsActive())
            {
                // Ends the backtrack only after Minimum has passed, when the action is no longer
                // held or backtracking has been disabled.
                if (ElapsedTime() > Minimum && (!GameWorld.controller.ContainsAsBool(ActionType.Backtrack) || IsDisabled())) //End normally.
                    ForceEnd();
            }
            else //Fast undo..
            {
                // A new backtrack also needs more than one second (10000000 ticks) of
                // GameClock.Now since the last frame of a running cinematic.
                if (GameWorld.controller.ContainsAsBool(ActionType.Backtrack) && !IsDisabled() && GameClock.Now - lastCinematicsGameClockNow > 10000000)
                {
                    // Holding the action during the five-frame delay marks it as held, so the
                    // backtrack will not start until the action is released and pressed again.
                    if (!JustGotDone()) //Delay to prevent spamming.
                    {
                        //Make sure we don't restart just so we can just start another another one immediately    
                        if (!previouslyHeldBacktrack)
                            Begin();
                    }
                    else
                        previouslyHeldBacktrack = true;
                }
            }

            // Releasing the action clears the hold mark, which allows the next press to begin.
            if (!GameWorld.controller.ContainsAsBool(ActionType.Backtrack))
                previouslyHeldBacktrack = false;

            framesSinceLast++;
        }

        private static void SetLastCinematicsTime()
        {
            // Each step of this chain is null-checked; the time is recorded only while a cinematic
            // is still playing.
            if (GameWorld.player != null && GameWorld.player.level != null && GameWorld.player.level.camera != null && GameWorld.player.level.camera.cinematics != null && !GameWorld.player.level.camera.cinematics.IsDone())
                lastCinematicsGameClockNow = GameClock.Now;
        }

        public static long ElapsedTime() //In ticks
        {
            if (IsActive())
                return (long)((GameClock.Now - startTime) * GetBacktrackSpeed());
            else
                return -1;
        }
    }
}
