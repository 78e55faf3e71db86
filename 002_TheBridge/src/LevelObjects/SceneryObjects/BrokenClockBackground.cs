namespace TheBridge.LevelObjects.SceneryObjects
{
    using Audio.Enums;
    using Clock;
    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Factories;
    using GameElements;
    using Levels;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Rendering;

    /// <summary>
    /// The clock in the background in the Time level, that is broken.
    /// </summary>
    internal class BrokenClockBackground : LevelObject
    {
        /// <summary>
        /// The number of angular velocity samples to count for when determining whether to play the ticking sfx of the minutes
        /// hand.
        /// </summary>
        private const int AngularVelocitySampleSize = 25;

        /// <summary>
        /// The physics engine this clock is running off of.
        /// </summary>
        private readonly World personalPhysicsSimulator;

        /// <summary>
        /// The minute hand body.
        /// </summary>
        private readonly Body minuteHandBody;

        /// <summary>
        /// The backtrack states of the broken minute hand.
        /// </summary>
        private readonly BrokenClockHandBacktrackStateManager previousBrokenHandStates;

        /// <summary>
        /// The speed of the clock.
        /// </summary>
        private readonly float speed;

        /// <summary>
        /// The center of the clock.
        /// </summary>
        public Vector2 Center;

        /// <summary>
        /// A value indicating whether the body is resetting.
        /// </summary>
        private bool isResetting;

        /// <summary>
        /// The angle of the hours hand during the last update.
        /// </summary>
        private float lastAngleTicks;

        /// <summary>
        /// The last time at which the angular velocity was low.
        /// </summary>
        private long lastAngularVelcoityLowTime;

        /// <summary>
        /// A value indicating whether the angular velocity was last low.
        /// </summary>
        private bool lastAngularVelocityWasLow;

        /// <summary>
        /// The time at which this clock was last updated.
        /// </summary>
        private long lastRecordedTme;

        /// <summary>
        /// A value indicating whether the last rotation was to the left of zero.
        /// </summary>
        private bool previousRotationWasLeftOfZero;

        /// <summary>
        /// The offset to make the time approapriate to the sped-up or slowed-down clock.
        /// </summary>
        private long timeOffset;

        /// <summary>
        /// Initializes a new instance of the BrokenClockBackground class.
        /// </summary>
        /// <param name="level">The level to associate with.</param>
        /// <param name="center">The center of the clock.</param>
        /// <param name="speed">The speed of the clock.</param>
        public BrokenClockBackground(Level level, Vector2 center, float speed, float layerDepth)
            : base(level, layerDepth)
        {
            this.Center = center;
            this.speed = speed;
            this.timeOffset = GameClock.DTNow;
            this.lastRecordedTme = GameClock.BacktrackNow;
            this.isResetting = false;

            // Seven gravity entries appear to give one per gravity plane. This private world
            // drives only the loose minute hand.
            this.personalPhysicsSimulator = new World(new Vector2[]
            {
                new Vector2(0, 500),
                new Vector2(0, 500),
                new Vector2(0, 500),
                new Vector2(0, 500),
                new Vector2(0, 500),
                new Vector2(0, 500),
                new Vector2(0, 500)
            });
            this.minuteHandBody = BodyFactory.CreateBody(this.personalPhysicsSimulator, GravityPlane.Normal);
            Fixture fixture = FixtureFactory.CreateRectangle(5, 20, 100, Vector2.Zero, this.minuteHandBody, GravityPlane.Normal);
            fixture.Friction = 0.9f;
            this.minuteHandBody.FixtureList.Add(fixture);
            this.minuteHandBody.IsStatic = false;
            this.minuteHandBody.AngularDamping = 20;
            this.minuteHandBody.LinearDamping = 0.9f;
            // The anchor point is far from any other body, and the hand swings on it about its
            // local point (2.5, 0).
            JointFactory.CreateFixedRevoluteJoint(this.personalPhysicsSimulator, this.minuteHandBody, new Vector2(2.5f, 0), new Vector2(100000, 100000));
            // The body rotation is not wrapped, so the angle code below normalises it with modulo.
            this.minuteHandBody.Rotation = 2763.0422f;

            this.previousBrokenHandStates = new BrokenClockHandBacktrackStateManager(this.minuteHandBody);

            // Calculates the state of the hours hand on the first frame, and quickly simulates down the clock.
            this.lastAngleTicks = (this.GetCurrentTicks() / 6e8f) % 1;
            // Pre-steps the simulation with large steps so the hand starts out settled.
            for (int i = 0; i < AngularVelocitySampleSize; i++)
            {
                this.personalPhysicsSimulator.Step(1 / 6f);
            }
        }

        /// <summary>
        /// Gets the current number of ticks, used for measuring time.
        /// </summary>
        /// <returns>The current number of ticks.</returns>
        private long GetCurrentTicks()
        {
            // Unlike the working clock, timeOffset is not added here, so the reset correction has
            // no effect on the displayed time.
            return (long)(GameClock.BacktrackNow * this.speed);
        }

        /// <summary>
        /// Gets the angle of the minutes hand.
        /// </summary>
        /// <returns>The angle in radians.</returns>
        private float GetMinutesAngle()
        {
            float angle = this.minuteHandBody.Rotation;

            // Sets the minute hand's angle.
            return angle + (float)System.Math.PI * 1.5f;
        }

        /// <summary>
        /// Gets the angle of the hours hand.
        /// </summary>
        /// <returns>The angle in radians.</returns>
        private float GetHoursAngle()
        {
            // 6e8 ticks is one minute, so this is the fraction 0 to 1 through the current scaled
            // minute.
            float ticksInMinutes = (this.GetCurrentTicks() / 6e8f) % 1; // Produces a fraction for how far we are through any minute.
            float temp = ticksInMinutes * ticksInMinutes;
            temp *= temp;
            temp *= temp;
            // t^8 * (1 - t) stays near zero for most of the minute, then rises sharply and drops
            // back at t = 1. The result is a twitch in degrees; at t = 8/9, about 0.389 * 0.111 *
            // 23.09 gives about 1 degree.
            temp = temp * (1 - ticksInMinutes) * 23.092058f;
            return (float)(System.Math.PI * 0.75) - temp * (1 / 180f) * (float)(System.Math.PI * 2);
        }

        /// <summary>
        /// Resolves any reset option.
        /// </summary>
        private void ResolveReset()
        {
            this.isResetting = false;
            this.timeOffset += (long)((this.lastRecordedTme - GameClock.BacktrackNow) * this.speed);
        }

        /// <summary>
        /// Resets the level object to its original state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.previousBrokenHandStates.Clear();
            this.isResetting = true;
            this.lastAngularVelocityWasLow = true;
            this.previousRotationWasLeftOfZero = false;
        }

        /// <summary>
        /// Updates the level object.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (this.isResetting)
            {
                this.ResolveReset();
            }

            // The sounds are checked before lastRecordedTme is updated and before physics steps,
            // so they react to the hand state from the previous frame.
            this.TryPlayZeroChime();
            this.TryPlaySqueakSound();

            this.lastRecordedTme = GameClock.BacktrackNow;

            // Shifted by half a minute, so the tick sounds when the twitch is 0.6 of a minute past
            // the half-minute point.
            float angleTicks = ((this.GetCurrentTicks() / 6e8f) + 0.5f) % 1;
            if (!TimeBacktracker.IsActive() && angleTicks > 0.6f && this.lastAngleTicks <= 0.6f)
            {
                GameWorld.audioManager.PlaySound(true, SoundType.ClockTick, 0.045f);
            }

            this.lastAngleTicks = angleTicks;

            if (TimeBacktracker.IsActive())
            {
                this.previousBrokenHandStates.PopAndSet();
            }
            else
            {
                // Only the first gravity entry is copied from the level, so the hand always falls
                // with the normal plane's gravity.
                this.personalPhysicsSimulator.Gravity[0] = this.level.physicsSimulator.Gravity[0];
                // Kept awake so gravity changes take effect even after the hand has come to rest.
                this.minuteHandBody.Awake = true;
                this.personalPhysicsSimulator.Step(1 / 60f);
                this.previousBrokenHandStates.Push();
            }
        }

        /// <summary>
        /// Tries to play the ticking sfx for when the minutes hand passes 12.
        /// </summary>
        private void TryPlayZeroChime()
        {
            // Maps the rotation into 0 to 2 pi with twelve o'clock at 0. The negative branch is
            // needed because C# % can return negative values.
            float minuteAngle = (this.minuteHandBody.Rotation + (float)System.Math.PI) % (float)(System.Math.PI * 2);
            if (minuteAngle < 0)
            {
                minuteAngle += (float)(System.Math.PI * 2);
            }

            // Mirrors the angle so that passing twelve in either direction lands just above zero.
            minuteAngle = (float)(System.Math.PI * 2) - minuteAngle;
            // The chime needs the hand to have been in the last quarter before it lands in the
            // first, past a 0.05 dead zone.
            bool shouldPlayTickingSound = minuteAngle > 0.05f && minuteAngle < (float)System.Math.PI * 0.5f && this.previousRotationWasLeftOfZero;

            if (minuteAngle > System.Math.PI * 1.5f && minuteAngle <= System.Math.PI * 2)
            {
                this.previousRotationWasLeftOfZero = true;
            }
            else if (minuteAngle > System.Math.PI && minuteAngle <= System.Math.PI * 1.5f)
            {
                this.previousRotationWasLeftOfZero = false;
            }

            if (shouldPlayTickingSound)
            {
                // The flag is cleared even when the sound is suppressed, so one crossing never
                // chimes twice.
                this.previousRotationWasLeftOfZero = false;

                // Sound is muted during the first two seconds of game time and around
                // backtracking.
                if (GameClock.Now < 20000000L || TimeBacktracker.IsActive() || TimeBacktracker.JustGotDone())
                {
                    return;
                }

                GameWorld.audioManager.PlaySound(true, SoundType.ClockChime, 0.6f);
            }
        }

        /// <summary>
        /// Tries to play the squeaky sfx for when the angular velocity overcomes the stictional forces.
        /// </summary>
        private void TryPlaySqueakSound()
        {
            float absAngluarVelocity = System.Math.Abs(this.minuteHandBody.AngularVelocity);
            bool angularVelocityIsHighEnough = absAngluarVelocity > 0.5f;
            // Below 0.1 the hand is treated as stuck, and the low time is refreshed every frame it
            // stays stuck.
            if (absAngluarVelocity < 0.1f)
            {
                this.lastAngularVelocityWasLow = true;
                this.lastAngularVelcoityLowTime = GameClock.Now;
            }

            if (this.lastAngularVelocityWasLow)
            {
                // A squeak plays only when the hand speeds past 0.5 within half a second of being
                // stuck; a slow speed-up never squeaks.
                if (angularVelocityIsHighEnough && GameClock.Now - this.lastAngularVelcoityLowTime < 5000000L)
                {
                    this.lastAngularVelocityWasLow = false;

                    if (GameClock.Now < 20000000L || TimeBacktracker.IsActive() || TimeBacktracker.JustGotDone())
                    {
                        return;
                    }

                    // The direction of spin chooses between the two squeak sounds.
                    GameWorld.audioManager.PlaySound(
                        false,
                        this.minuteHandBody.AngularVelocity > 0 ? SoundType.ClockTickLong1 : SoundType.ClockTickLong2, 
                        0.6f);
                }
            }
        }

        /// <summary>
        /// Draws a level object.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (this.isResetting)
            {
                this.ResolveReset();
            }

            // Different from the standard drawing code to prevent too much bloating.
            Drawer.Draw(
                TextureStatic.Get(ImageType.ClockHourHand),
                this.Center,
                TextureStatic.GetClipRectangle(ImageType.ClockHourHand),
                Color.White,
                this.GetHoursAngle(),
                TextureStatic.GetOrigin(ImageType.ClockHourHand),
                0.5f,
                SpriteEffects.None,
                this.LayerDepth);

            // Different from the standard drawing code to prevent too much bloating.
            Drawer.Draw(
                TextureStatic.Get(ImageType.ClockMinuteHand),
                this.Center,
                TextureStatic.GetClipRectangle(ImageType.ClockMinuteHand),
                Color.White,
                this.GetMinutesAngle(),
                TextureStatic.GetOrigin(ImageType.ClockMinuteHand),
                0.5f, 
                SpriteEffects.None,
                this.LayerDepth + 1e-06f);
        }
    }
}
