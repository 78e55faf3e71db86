/*
 * Snapshot node for a goal lock: the lock animation frame, the open flag and the BacktrackNow time
 * it was taken, linked through Next into a history stack or a free list.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Mechanics;
    using Microsoft.Xna.Framework;

    internal class GoalBacktrackState
    {
        public bool IsOpen;
        public byte LockFrame;
        public GoalBacktrackState Next;
        public long TimeStamp;

        public void Reset(byte lockFrame, bool isOpen)
        {
            TimeStamp = GameClock.BacktrackNow;
            LockFrame = lockFrame;
            IsOpen = isOpen;
        }

        public bool Equals(GoalLockAnimation goalLock)
        {
            // Clamps the live frame to 0–12 the same way Push does, so a live frame of 15 matches
            // a stored 12.
            return ((LockFrame == (byte)MathHelper.Clamp((float)goalLock.currentLockAnimationFrame, 0, 12f)) && (IsOpen == goalLock.isOpen));
        }
    }
}
