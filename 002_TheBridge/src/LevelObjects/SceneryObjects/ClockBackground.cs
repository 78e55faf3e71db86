namespace TheBridge.LevelObjects.SceneryObjects
{
    using Audio.Enums;
    using Clock;
    using GameElements;
    using Levels;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Rendering;

    /// <summary>
    /// The clock in the background in the Time level.
    /// </summary>
    internal class ClockBackground : LevelObject
    {
        /// <summary>
        /// The offset that must be added to the angle of the minutes hand.
        /// </summary>
        private const float MinuteStartOffset = (float)System.Math.PI;

        /// <summary>
        /// The offset that must be added to the angle of the hours hand.
        /// </summary>
        private const float HourStartOffset = (float)(System.Math.PI + System.Math.PI * 0.25f);

        /// <summary>
        /// The backtrack states of the clock.
        /// </summary>
        private readonly ClockBackgroundBacktrackStateManager previousStates;

        /// <summary>
        /// The speed of the clock.
        /// </summary>
        public readonly float speed;

        /// <summary>
        /// The center of the clock.
        /// </summary>
        public Vector2 Center;

        /// <summary>
        /// The total number of clock ticks to be played.
        /// </summary>
        public int clockTicksRemaining;

        /// <summary>
        /// A value indicating whether an attempt has been made to play the first clock chime.
        /// </summary>
        private bool hasTriedToPlayFirstChime;

        /// <summary>
        /// A value indicating whether the body is resetting.
        /// </summary>
        private bool isResetting;

        /// <summary>
        /// The time at which this clock was last updated.
        /// </summary>
        private long lastRecordedTme;

        /// <summary>
        /// The next clock tick.
        /// </summary>
        public long nextClockTick;

        /// <summary>
        /// The previous position of the minutes hand.
        /// </summary>
        private float previousMinutesHandAngle;

        /// <summary>
        /// The offset to make the time approapriate to the sped-up or slowed-down clock.
        /// </summary>
        private long timeOffset;

        /// <summary>
        /// These offsets are added to the hand angles only while dark worlds are enabled and the
        /// clock has started.
        /// </summary>
        private float hourAngleOffset;
        private float minuteAngleOffset;
        private bool hasStarted;

        /// <summary>
        /// Initializes a new instance of the ClockBackground class.
        /// </summary>
        /// <param name="level">The level this object is associated with.</param>
        /// <param name="center">The center of the clock.</param>
        /// <param name="speed">The speed of the clock.</param>
        public ClockBackground(Level level, Vector2 center, float speed, float layerDepth)
            : base(level, layerDepth)
        {
            this.Center = center;
            this.speed = speed;
            // Starts the clock partway through its cycle, scaled by speed; for example, a speed of
            // 1 gives 423 seconds in TimeSpan ticks.
            this.timeOffset = (long)(423.3f * this.speed) * System.TimeSpan.TicksPerSecond;
            this.lastRecordedTme = GameClock.BacktrackNow;
            this.isResetting = false;
            this.nextClockTick = 0;
            this.clockTicksRemaining = 0;
            // An angle above 1.5 pi makes the first update able to count as passing the hour if
            // the minute hand starts just past twelve.
            this.previousMinutesHandAngle = 100f; // Value that will never be reached
            this.hasTriedToPlayFirstChime = false;
            this.hourAngleOffset = HourStartOffset;
            this.minuteAngleOffset = MinuteStartOffset;
            this.hasStarted = false;

            this.previousStates = new ClockBackgroundBacktrackStateManager(this);
        }

        /// <summary>
        /// Only the first call takes effect until the next reset.
        /// </summary>
        public void Start()
        {
            if (!hasStarted)
            {
                hasStarted = true;
                // With hasStarted already set, the angle getters now include these offsets.
                // Setting them to the negated start offsets first makes the next two lines come
                // out so each hand still shows its start angle at this moment and moves on from
                // there.
                hourAngleOffset = -HourStartOffset;
                minuteAngleOffset = -MinuteStartOffset;
                hourAngleOffset = -GetHoursAngle();
                minuteAngleOffset = -GetMinutesAngle();
            }
        }

        /// <summary>
        /// Gets the current number of ticks, used for measuring time.
        /// </summary>
        /// <returns>The current number of ticks.</returns>
        private long GetCurrentTicks()
        {
            // Time is in TimeSpan ticks, scaled by speed and shifted by timeOffset.
            return (long)(GameClock.BacktrackNow * this.speed) + this.timeOffset;
        }

        /// <summary>
        /// Gets the angle of the hour.
        /// </summary>
        /// <returns>The angle in radians.</returns>
        public float GetHoursAngle()
        {
            if (GameWorld.EnableDarkWorlds)
            {
                if (!hasStarted) return HourStartOffset;
                // 4.32e11 ticks is 12 hours, so the hour hand turns once per 12 scaled hours.
                return (float)(System.Math.PI * 2) * (this.GetCurrentTicks() / 4.32e11f) + hourAngleOffset;
            }
            return (float)(System.Math.PI * 2) * (this.GetCurrentTicks() / 4.32e11f);
        }

        /// <summary>
        /// Gets the angle of the minute.
        /// </summary>
        /// <returns>The angle in radians.</returns>
        public float GetMinutesAngle()
        {
            if (GameWorld.EnableDarkWorlds)
            {
                if (!hasStarted) return MinuteStartOffset;
                // 3.6e10 ticks is one hour, so the minute hand turns once per scaled hour.
                return (float)(System.Math.PI * 2) * (this.GetCurrentTicks() / 3.6e10f) + minuteAngleOffset;
            }
            return (float)(System.Math.PI * 2) * (this.GetCurrentTicks() / 3.6e10f);
        }

        /// <summary>
        /// Resolves any reset option.
        /// </summary>
        private void ResolveReset()
        {
            this.isResetting = false;
            // Shifts timeOffset by the scaled time that passed since the last recorded update, so
            // the displayed time does not jump after a reset.
            this.timeOffset += (long)((this.lastRecordedTme - GameClock.BacktrackNow) * this.speed);
        }

        /// <summary>
        /// Resets the level object to its original state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // The offset correction waits until the next Update or Draw, when BacktrackNow
            // reflects the reset.
            this.isResetting = true;
            this.previousStates.Clear();
        
            hourAngleOffset = 0;
            minuteAngleOffset = 0;
            hasStarted = false;
        }

        /// <summary>
        /// Gets the number of ticks for the current hour.
        /// </summary>
        /// <returns>The number of ticks; from 1 to 12, both inclusive.</returns>
        private int GetHour()
        {
            // C# % keeps the sign of the dividend, so a negative angle stays negative here and
            // then matches no hour well.
            float hoursAngle = this.GetHoursAngle() % (float)(System.Math.PI * 2);
            float[] differencesArray = new float[12];
            for (int i = 0; i < differencesArray.Length; i++)
            {
                // Index i stands for hour i + 1, at (i + 1) * pi / 6; for i = 11 the modulo turns
                // 2 pi into 0, so twelve o'clock matches an angle near zero.
                differencesArray[i] = System.Math.Abs((float)(((1 + i) * System.Math.PI) / 6) % (float)(System.Math.PI * 2) - hoursAngle);
            }

            int closestIndex = 0;
            float closestDifference = float.MaxValue;
            for (int i = 0; i < differencesArray.Length; i++)
            {
                if (differencesArray[i] < closestDifference)
                {
                    closestDifference = differencesArray[i];
                    closestIndex = i;
                }
            }

            // Returns 1 to 12; on ties the lower hour wins.
            return closestIndex + 1;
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

            float minutesAngle = this.GetMinutesAngle() % (float)(System.Math.PI * 2);
            // The minute hand wrapping from the last quarter to the first counts as passing the
            // hour. This is checked only while time runs forward.
            if (!TimeBacktracker.IsActive() && this.previousMinutesHandAngle > System.Math.PI * 1.5f && minutesAngle < System.Math.PI * 0.5f)
            {
                if (GameWorld.EnableDarkWorlds)
                {
					// With dark worlds enabled, a single chime is queued instead of one per hour.
					this.clockTicksRemaining = 1;
                }
                else
                {
					this.clockTicksRemaining = this.GetHour();
				}
                // Zero makes the first chime due at once.
                this.nextClockTick = 0;
            }

            this.previousMinutesHandAngle = minutesAngle;

            if (!TimeBacktracker.IsActive())
            {
                if (this.clockTicksRemaining > 0)
                {
                    // The first hour crossing after construction is consumed without playing
                    // anything.
                    if (!this.hasTriedToPlayFirstChime)
                    {
                        this.hasTriedToPlayFirstChime = true;
                        this.clockTicksRemaining = 0;
                    }
                    else if (GameClock.BacktrackNow >= this.nextClockTick)
                    {
                        this.clockTicksRemaining--;
                        // Chimes are 1.2 seconds apart, 12000000 TimeSpan ticks.
                        this.nextClockTick = GameClock.BacktrackNow + 12000000L;
                        GameWorld.audioManager.PlaySound(true, SoundType.ClockChime, 0.25f);
                    }
                }

                // State is pushed while time runs forward and popped while backtracking, so the
                // two must stay paired one to one per update.
                this.previousStates.Push();
            }
            else
            {
                this.previousStates.PopAndSet();
            }

            this.lastRecordedTme = GameClock.BacktrackNow;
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
                this.LayerDepth + 0.002f);
        }
    }
}
