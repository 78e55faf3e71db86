using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// While the player is inside and the level's gravity plane controller is on, the triggers
    /// turn the controller's plane instead of the player's gravity (GravityPlaneController.ContainsPlayer).
    /// </summary>
    class GravityPlaneControlRegion : PolygonRegion
    {
        private bool containedPlayer;

        public GravityPlaneControlRegion(Level level, Vertices vertices, Vector2 center)
            : base(level, 0f, vertices, center, false)
        {
        }

        public override void Reset()
        {
            base.Reset();
            containedPlayer = false;
        }

        public override void Update()
        {
            Vector2 position = GameWorld.player.body.Position;
            bool inside = GravityPlaneController.Instance != null && GravityPlaneController.Instance.IsOn && IsInsideRegion(ref position);
            if (inside)
                GameWorld.player.LastInVeilTime = GameClock.BacktrackNow;
            if (inside != containedPlayer && !TimeBacktracker.IsActive())
                GameWorld.audioManager.PlaySound(false, inside ? SoundType.EnterVeil : SoundType.ExitVeil);
            GravityPlaneController.ContainsPlayer = containedPlayer = inside;
        }
    }
}
