// Stand-in for the WinRT APIs Windows.Devices.Sensors (Inclinometer) and Windows.Graphics.Display
// (DisplayProperties), which exist only on Windows. No inclinometer exists on these machines:
// Inclinometer.GetDefault() answers null until a reading source is given with
// Inclinometer.SetReadingSource, and a reading then reports the roll that source gives last.
namespace Windows.Devices.Sensors
{
    using System;

    public class InclinometerReading
    {
        public float RollDegrees { get; internal set; }
    }

    public class Inclinometer
    {
        static Func<float> readingSource;

        readonly Func<float> source;

        Inclinometer(Func<float> source)
        {
            this.source = source;
        }

        public uint MinimumReportInterval { get { return 16; } }

        public uint ReportInterval { get; set; }

        /// <summary>Gives the stand-in a source of roll readings in degrees; null removes the sensor.</summary>
        public static void SetReadingSource(Func<float> source)
        {
            readingSource = source;
        }

        public static Inclinometer GetDefault()
        {
            Func<float> source = readingSource;
            return source == null ? null : new Inclinometer(source);
        }

        public InclinometerReading GetCurrentReading()
        {
            return new InclinometerReading { RollDegrees = this.source() };
        }
    }
}

namespace Windows.Graphics.Display
{
    [System.Flags]
    public enum DisplayOrientations
    {
        None = 0,
        Landscape = 1,
        Portrait = 2,
        LandscapeFlipped = 4,
        PortraitFlipped = 8,
    }

    public static class DisplayProperties
    {
        public static DisplayOrientations AutoRotationPreferences { get; set; }
    }
}
