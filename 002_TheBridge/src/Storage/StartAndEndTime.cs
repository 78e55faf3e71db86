namespace TheBridge.Storage
{
    using System;

    /// <summary>
    /// When a level was last started and last finished (GameClock ticks, 0 for never), and whether
    /// that happened in the trial. Its text form is one save slot: "StartTime,EndTime,ForDemo",
    /// ForDemo written as 1 or 0.
    /// </summary>
    internal class StartAndEndTime
    {
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public bool ForDemo { get; set; }

        /// <summary>
        /// The most recent activity; not 0 once the level has been visited.
        /// </summary>
        public long MaxTime
        {
            get { return Math.Max(StartTime, EndTime); }
        }

        public void Reset()
        {
            StartTime = 0;
            EndTime = 0;
            ForDemo = false;
        }

        /// <summary>
        /// Reads a slot written by ToString. A part that is missing or not a number leaves its
        /// value as it was.
        /// </summary>
        public void FromString(string input)
        {
            string[] parts = (input ?? string.Empty).Split(',');
            long value;
            if (parts.Length > 0 && long.TryParse(parts[0], out value))
                StartTime = value;
            if (parts.Length > 1 && long.TryParse(parts[1], out value))
                EndTime = value;
            if (parts.Length > 2 && long.TryParse(parts[2], out value))
                ForDemo = value != 0;
        }

        public override string ToString()
        {
            return StartTime + "," + EndTime + "," + (ForDemo ? "1" : "0");
        }
    }
}
