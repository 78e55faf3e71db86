/*
 * Drives gamepad vibration for one player index: Rumble sets motor strengths and an end time, and
 * Update, called repeatedly, resends them until that time passes, rumbling is disabled or no pad
 * is connected, then sends zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
namespace TheBridge.Input {
    class RumblePack {
        float left;
        private PlayerIndex playerIndexStore;
        float right;
        long rumbleEndTime = 0;
        public RumblePack(PlayerIndex playerIndex) {
            this.playerIndex = playerIndex;
        }
        public PlayerIndex playerIndex {
            get { return playerIndexStore; }
            // Stops vibration on all four pads before switching, so the previous pad doesn't keep
            // rumbling.
            set {
                for (PlayerIndex i= PlayerIndex.One; i <= PlayerIndex.Four; i++) {
                    GamePad.SetVibration(i, 0f, 0f);
                }
                playerIndexStore = value;
            }
        }
        public void Rumble(float left, float right,long duration) {
            if (Controller.EnableRumbling) {
                this.left = left;
                this.right = right;
                GamePad.SetVibration(playerIndex, this.left, this.right);
                // The end time is in GameClock.DTNow units; when rumbling is disabled, the call
                // changes nothing.
                rumbleEndTime = duration + GameClock.DTNow;
            }
        }
        public void ClearRumble() {
            left = right = 0;
            GamePad.SetVibration(playerIndex, left, right);
        }
        public void Update() {
            if (!Controller.EnableRumbling || GameClock.DTNow > rumbleEndTime || !PCIntegrator.IsGamePadConnected() ) {
                left = right = 0;
            }
            GamePad.SetVibration(playerIndex,left,right);
        }
    }
}
