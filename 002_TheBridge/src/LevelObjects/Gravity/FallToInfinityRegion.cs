/*
 * Kills the player once its body is inside this polygon region and its position is also outside
 * the camera's buffered view rectangle, first recording the fall-off scenario for the level-over
 * screen. IsOn gates detection: when it is false, IsInsideRegion reports false and Update never
 * kills. Draw is empty.
 */
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Screens;
using FarseerPhysics.Common;
using TheBridge.LevelObjects.Mechanics;

namespace TheBridge.LevelObjects.Gravity
{
    class FallToInfinityRegion : PolygonRegion
    {
        public Player targetPlayer;
        public bool IsOn;

        #region Initialization

        public FallToInfinityRegion(Level level, Vertices vertices, Vector2 center)
            : base(level, 0f, vertices, center, true)
        {
            // The player is read once from GameWorld.player here, so later changes to that field
            // are not seen by this region.
            targetPlayer = GameWorld.player;
            IsOn = true;
        }

        #endregion

        #region Updating

        public override void Update()
        {
            base.Update();
            if (targetPlayer != null && targetPlayer.body != null)
            {
                Vector2 point = targetPlayer.body.Position;
                // Entering the region alone is not enough; the player must also have left the
                // camera's buffered view.
                if (IsInsideRegion(ref point) && !level.camera.ContainsPointInBufferedViewRectangle(targetPlayer.body.Position))
                {
                    LevelOverScreen.Scenerio = LevelResetScenerio.PlayerFallOff;
                    targetPlayer.Kill(false);
                }
            }
        }

        public override bool IsInsideRegion(ref Vector2 worldPoint)
        {
            if (!IsOn)
            {
                return false;
            }
            return base.IsInsideRegion(ref worldPoint);
        }

        #endregion

        #region Sound and Rendering

        public override void Draw()
        {
        }

        #endregion
    }
}
