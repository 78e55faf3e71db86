/*
 * Snapshot node of whether the camera rotation is flipped, stamped with the backtrack clock.
 */
using TheBridge.Cameras;

namespace TheBridge.Clock
{
    internal class TwoPlayerBacktrackState
    {
        public bool CameraForcedFlipped;
        public TwoPlayerBacktrackState Next;
        public long TimeStamp;

        public void Reset(bool cameraForcedFlipped)
        {
            TimeStamp = GameClock.BacktrackNow;
            CameraForcedFlipped = cameraForcedFlipped;
        }

        /// <summary>
        /// Compares the stored flag with the camera's FlipCameraRotation.
        /// </summary>
        public bool Equals(Camera camera)
        {
            return CameraForcedFlipped == camera.FlipCameraRotation;
        }
    }
}
