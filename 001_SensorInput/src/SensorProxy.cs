/*
 * Reads the device's roll angle from the default inclinometer on demand and locks the display to
 * landscape. The constructor obtains the sensor through Reset; each GetRoll call polls it and
 * reuses the last roll when no reading arrives. If the roll stays unchanged across many calls, the
 * sensor is fetched again. Without a sensor, roll is 0.
 */
namespace SensorInput
{
	using System;
	using Windows.Devices.Sensors;
	using Windows.Graphics.Display;

	public class SensorProxy
    {
        const int IterationResetValue = 1000;

        Inclinometer incline;
        float previousRoll;
        int iterationsUntilNextReset;

        public SensorProxy()
        {
            try
            {
                this.iterationsUntilNextReset = IterationResetValue;
                this.previousRoll = 0.0f;
                this.Reset();
                DisplayProperties.AutoRotationPreferences = DisplayOrientations.Landscape;
            }
            catch (Exception)
            {
            }
        }

        void Reset()
        {
            try
            {
                this.incline = Inclinometer.GetDefault();
                if (this.incline != null)
                {
                    UInt32 minInterval = this.incline.MinimumReportInterval;
                    // Report interval is at least 16 ms: a minimum of 8 gives 16, a minimum of 20
                    // gives 20.
                    this.incline.ReportInterval = minInterval > 16 ? minInterval : 16;
                }
            }
            catch(Exception)
            {
            }
        }

        public float GetRoll()
        {
            if (this.incline != null)
            {
                InclinometerReading reading = this.incline.GetCurrentReading();
                // A null reading repeats the previous roll and counts as unchanged.
                float roll = reading != null ? reading.RollDegrees : this.previousRoll;

                if (roll != this.previousRoll)
                {
                    this.iterationsUntilNextReset = IterationResetValue;
                    this.previousRoll = roll;
                }

                // After a change the count starts at 999, so the 999th unchanged call after it
                // reacquires the sensor.
                if (--this.iterationsUntilNextReset <= 0)
                {
                    this.iterationsUntilNextReset = IterationResetValue;
                    this.Reset();
                }

                return roll;
            }
            return 0.0f;
        }
    }
}
