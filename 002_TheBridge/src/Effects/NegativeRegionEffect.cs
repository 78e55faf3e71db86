/*
 * Drives the negative-region shader, with the dark variant chosen in the constructor, and gives it
 * a scrolling offset that points against the gravity of the camera-aligned plane. Update records
 * Factor and AllFactor each frame in a VeilEffectBacktrackStateManager and replays them while time
 * is rewound. SetPreRenderState computes the offset and the wrapping time parameters.
 */
using TheBridge.Clock;
using TheBridge.GameElements;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Gravity;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Effects
{
    internal class NegativeRegionEffect : CustomEffect
    {
        public float AllFactor;
        private readonly VeilEffectBacktrackStateManager previousStates;

        public NegativeRegionEffect(bool forDark)
            : base(forDark ? EffectType.NegativeRegionForDark : EffectType.NegativeRegion)
        {
            // Starts at 1, unlike the base class, so the inherited IsActive reports true until
            // Factor is set to 0.
            Factor = 1;
            AllFactor = 0;

            previousStates = new VeilEffectBacktrackStateManager(this);
        }

        public override void ResetFactor()
        {
            Factor = 1;
            AllFactor = 0;
        }

        public override void Update()
        {
            // A clock at zero means a new timeline, so the recorded history is dropped.
            if (GameClock.Now == 0) previousStates.Clear();

            base.Update();

            if (!TimeBacktracker.IsActive())
                previousStates.Push();
            else previousStates.PopAndSet();
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();

            Vector2 offset = Vector2.Zero;

            // Without a gravity controller or camera, both intensities are zeroed here, which
            // changes effect state during rendering and not only the shader parameters.
            if (GravityPlaneController.Instance == null || GameWorld.player.level == null || GameWorld.player.level.camera == null)
            {
                Factor = 0;
                AllFactor = 0;
            }
            else
            {
                Vector2 gravityAlignedWithCamera = GravityPlaneController.Instance.level.physicsSimulator.Gravity[(int) GravityPlaneController.Instance.CameraAlignmentPlane];

                // The gravity angle plus the camera angle plus π gives the on-screen direction
                // opposite gravity. While rewinding, that direction is multiplied by the negated
                // backtrack speed, so the drift reverses and scales with the rewind speed.
                offset = (TimeBacktracker.IsActive() ? -TimeBacktracker.GetBacktrackSpeed() : 1) * RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(gravityAlignedWithCamera.X, gravityAlignedWithCamera.Y) + GameWorld.player.level.camera.angle + MathHelper.Pi);
                offset.X = offset.X*264.8889f;
            }

            ActiveEffect.Parameters["factor"].SetValue(Factor);
            ActiveEffect.Parameters["allFactor"].SetValue(AllFactor);

            ActiveEffect.Parameters["offset"].SetValue(offset*.0015f);
            // Both time values wrap into [0, 1), and the 0.5 added to yTime shifts its phase away
            // from xTime.
            ActiveEffect.Parameters["xTime"].SetValue((107*(GameClock.BacktrackNow/7000000f))%1);
            ActiveEffect.Parameters["yTime"].SetValue((109*(GameClock.BacktrackNow/6000000f + .5f))%1);
        }
    }
}
