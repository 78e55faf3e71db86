/*
 * Ties a Vortex to a level action: the field is switched off while the action is active and back
 * on when it is not.
 */
using TheBridge.LevelObjects.Gravity;

namespace TheBridge.Levels.LevelActionDelegates {
    class FieldEnablingDelegate : ILevelActionDelegate {
        private readonly Vortex field;

        public FieldEnablingDelegate(Vortex field) {
            this.field = field;
        }

        public void DoWhenActive() {
            field.IsOn = false;
        }

        public void DoWhenNotActive() {
            field.IsOn = true;
        }
    }
}
