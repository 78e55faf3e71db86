/*
 * Manages one Konami-type wisp in static state. The first trigger from the controller spawns it
 * near the player, and later triggers mark it picked up. Once a picked-up wisp's Transparency
 * reaches 0, it is reset and moved back beside the player. Update must run every frame, Draw
 * renders the wisp, and Reset discards it.
 */
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.LevelObjects.Mechanics.Enums;
using Microsoft.Xna.Framework;
using TheBridge.Levels.Hub;
using TheBridge.WispManagement;

namespace TheBridge.GameElements
{
    internal static class KonamiCodeHelper
    {
        private static Wisp wisp;
        /// <summary>
        /// Set when a trigger marks the wisp picked up, and cleared once the wisp has gone fully
        /// transparent and been repositioned.
        /// </summary>
        private static bool launchWispWhenZeroTransparency;

        public static void Reset()
        {
            wisp = null;
            launchWispWhenZeroTransparency = false;
        }

        public static void Update()
        {
            bool konamiCodeActive = GameWorld.controller.KomaniActive();

            // No triggers fire once WispManager counts the Konami wisp as picked up, though an
            // existing wisp still updates and draws.
            if (!WispManager.HasPickedUpWisp(WispType.Konami))
            {
                // Fires only while the player has a level and a body, is in none of the listed
                // transition or death states, and is not on the bridge in the hub.
                if (konamiCodeActive && GameWorld.player != null && GameWorld.player.level != null &&
                    GameWorld.player.body != null && GameWorld.player.state != PlayerState.Sleeping &&
                    GameWorld.player.state != PlayerState.WakingUp && GameWorld.player.state != PlayerState.EnteringDoorway &&
                    GameWorld.player.state != PlayerState.BeingDrawn && GameWorld.player.state != PlayerState.Dying &&
                    GameWorld.player.state != PlayerState.WaitingToBeDrawn && !HubWorld.IsPlayerOnTheBridge())
                {
                    GameWorld.audioManager.PlaySound(false, SoundType.WispPickUp);
                    // The first trigger creates the wisp, and every later trigger reuses it.
                    if (wisp == null)
                    {
                        // The wisp appears 200 units above the player, against his average
                        // gravity. A zero vector here makes Normalize give NaN.
                        Vector2 normalizedVector = GameWorld.player.AverageVector;
                        normalizedVector.Normalize();
                        wisp = new Wisp(GameWorld.player.level, .97f, GameWorld.player.body.Position - normalizedVector * 200, WispType.Konami);
                    }
                    else
                    {
                        wisp.pickedUp = true;
                        launchWispWhenZeroTransparency = true;
                    }
                }
            }

            // The wisp stays frozen while the game clock is paused.
            if (wisp != null && !GameClock.IsPaused())
            {
                wisp.Update();
            }

            // Waits for the picked-up wisp to reach zero transparency, then clears pickedUp and
            // places it at the same 200-unit offset used on creation, so the same zero-vector
            // concern applies.
            if (launchWispWhenZeroTransparency && wisp != null && wisp.Transparency == 0)
            {
                launchWispWhenZeroTransparency = false;
                wisp.pickedUp = false;

                Vector2 normalizedVector = GameWorld.player.AverageVector;
                normalizedVector.Normalize();
                wisp.Position = GameWorld.player.body.Position - normalizedVector * 200;
            }
        }

        public static void Draw()
        {
            if (wisp != null)
            {
                wisp.Draw();
            }
        }
    }
}
