namespace TheBridge.Cameras
{
    /// <summary>
    /// The camera override of the veil levels: while it is active it owns the camera and the game
    /// world stands still (no physics step, gravity turn, vortex force or rewind). No code of the
    /// game starts one, so it stays inactive; a level is asked through
    /// Level.CanStartVeilCameraOverride before one may start.
    /// </summary>
    internal static class VeilCameraOverride
    {
        public static bool IsActive { get; private set; }

        public static bool CanRotateCamera
        {
            get { return !IsActive; }
        }

        public static void Update()
        {
        }

        public static void DisposeOfLevelStuff()
        {
            IsActive = false;
        }
    }
}
