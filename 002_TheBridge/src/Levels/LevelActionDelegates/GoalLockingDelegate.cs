/*
 * Opens a set of goal locks while a level action is active and closes them otherwise, setting
 * isOpen on every lock in each call. The single-lock constructor wraps its argument in a
 * one-element array, so both constructors share the same loops.
 */
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Levels.LevelActionDelegates {
    class GoalLockingDelegate : ILevelActionDelegate {
        private readonly GoalLockAnimation[] goalLocks;

        public GoalLockingDelegate(GoalLockAnimation[] goalLocks) {
            this.goalLocks = goalLocks;
        }

        public GoalLockingDelegate(GoalLockAnimation goalLock) {
            goalLocks = new GoalLockAnimation[] { goalLock };
        }

        public void DoWhenActive() {
            for (int n = 0; n < goalLocks.Length; n++) {
                goalLocks[n].isOpen = true;
            }
        }

        public void DoWhenNotActive() {
            for (int n = 0; n < goalLocks.Length; n++) {
                goalLocks[n].isOpen = false;
            }
        }
    }
}
