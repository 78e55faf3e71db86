/*
 * Drives the backtrack shader from two intensities: Factor, a wandering offset that rises while
 * time is being rewound, and blurFactor, a blur that rises while the player is dying or a
 * LevelOverScreen is open. StartBlur and StartBacktrack only wake the effect. Once it is active,
 * Update rederives both flags from live game state on each call and eases the two intensities.
 * SetPreRenderState then turns them into shader parameters.
 */
using System;
using TheBridge.Clock;
using TheBridge.GameElements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Effects
{
    internal class BacktrackEffect : CustomEffect
    {
        /// <summary>
        /// Blur intensity, kept in [0, 1] and separate from the inherited Factor that drives the
        /// offset.
        /// </summary>
        public float blurFactor;
        private bool hasStarted;
        private bool isWaiting;

        public BacktrackEffect()
            : base(EffectType.Backtrack)
        {
            hasStarted = false;
            isWaiting = false;
            blurFactor = 0;
        }

        public void StartBlur()
        {
            isWaiting = true;
        }

        /// <summary>
        /// Also restarts the offset ramp from zero.
        /// </summary>
        public void StartBacktrack()
        {
            hasStarted = true;
            Factor = 0;
        }

        public void Stop()
        {
            hasStarted = false;
            isWaiting = false;
        }

        /// <summary>
        /// Stays active while either flag is set or either intensity is still fading, so the ramps
        /// can finish before Update calls Stop.
        /// </summary>
        public override bool IsActive()
        {
            return hasStarted || isWaiting || Factor > 0 || blurFactor > 0;
        }

        public override void Update()
        {
            base.Update();

            // With both flags false and both intensities at zero this returns early, so live
            // backtracking or dying alone does not switch the effect on without a Start call.
            if (!IsActive())
            {
                Stop();
                return;
            }

            if (TimeBacktracker.IsActive()) hasStarted = true;
            else hasStarted = false;

            bool playerIsDying = GameWorld.player.state == PlayerState.Dying;

            int i;
            for (i = 0; i < GameWorld.screens.Count; i++)
                if (GameWorld.screens[i] is LevelOverScreen)
                {
                    playerIsDying = true;
                    break;
                }

            if (playerIsDying) isWaiting = true;
            else isWaiting = false;

            // The rise (x + 0.02) * 1.06 accelerates and takes about 23 updates to go from 0 to 1.
            // The fall (x - 0.05) * 0.95 takes about 14 updates to go from 1 to 0.
            if (hasStarted)
                Factor = MathHelper.Clamp((Factor + 0.02f) * 1.06f, 0, 1);
            else
                Factor = MathHelper.Clamp((Factor - 0.05f) * 0.95f, 0, 1);

            if (isWaiting) blurFactor = MathHelper.Clamp((blurFactor + 0.02f) * 1.06f, 0, 1);
            else
            {
                // While rewinding, the blur does not drop below 0.05, so a faint blur stays during
                // backtracking even when nobody is dying.
                float min = hasStarted ? 0.05f : 0f;
                blurFactor = MathHelper.Clamp((blurFactor - 0.05f) * 0.95f, min, 1);
            }
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();

            // Each offset is a sum of a sine and a cosine at unrelated rates, so it takes values
            // in [-2, 2] that wander without an obvious repeat.
            float timeToUse = GameClock.BacktrackNow/3000000f;

            float xOffset = (float) (Math.Cos(timeToUse) + Math.Sin(timeToUse*.73287743f));
            float yOffset = (float) (Math.Sin(timeToUse*.9175413f) + Math.Cos(timeToUse*.8175413f));

            // This works out to o * (1.25 - 0.125 * |o|). So 0 scales by 1.25, 1 becomes 1.125 and
            // ±2 stays ±2, which boosts small offsets by up to 25% while the peaks stay put.
            float xOffsetChange = Math.Abs(xOffset*.5f);
            xOffset = (1 - xOffsetChange)*(xOffset*1.25f) + xOffsetChange*xOffset;

            float yOffsetChange = Math.Abs(yOffset*.5f);
            yOffset = (1 - yOffsetChange)*(yOffset*1.25f) + yOffsetChange*yOffset;

            ActiveEffect.Parameters["bCoeff"].SetValue(blurFactor);
            // At full Factor the largest offset is 0.003 * 2 = 0.006.
            ActiveEffect.Parameters["xOffset"].SetValue(Factor*.003f*xOffset);
            ActiveEffect.Parameters["yOffset"].SetValue(Factor*.003f*yOffset);
        }
    }
}
