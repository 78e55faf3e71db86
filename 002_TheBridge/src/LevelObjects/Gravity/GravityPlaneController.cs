using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// The veil: a second gravity plane with its own direction. Its gravity is kept in the
    /// OffsetVector plane, which the triggers turn while the player is in a control region and the
    /// player's rewind restores; each update copies it to this plane and to the planes of the
    /// controller's bodies. It owns the veil's screen effect.
    /// </summary>
    class GravityPlaneController : LevelObject
    {
        public static bool ContainsPlayer;
        public static GravityPlaneController Instance;

        public GravityPlane CameraAlignmentPlane;
        /// <summary>
        /// When set, the level drives effect.Factor.
        /// </summary>
        public bool DoNotUpdateEffect;
        public NegativeRegionEffect effect;
        public bool IsOn;

        private readonly DynamicBody[] bodies;
        private readonly Vector2 initialGravity;
        private readonly GravityControllerBacktrackStateManager previousStates;

        public GravityPlaneController(Level level, Vector2 initialDirection, GravityPlane plane)
            : this(level, initialDirection, plane, new DynamicBody[0])
        {
        }

        public GravityPlaneController(Level level, Vector2 initialDirection, GravityPlane plane, DynamicBody[] bodies)
            : base(level, 0f)
        {
            Instance = this;
            CameraAlignmentPlane = plane;
            this.bodies = bodies;
            // Same strength as the level's own gravity.
            initialDirection.Normalize();
            initialGravity = initialDirection * 500;
            IsOn = true;
            effect = new NegativeRegionEffect(GameWorld.EnableDarkWorlds);
            EffectManager.EffectBank.Add(effect);
            previousStates = new GravityControllerBacktrackStateManager(this);
            level.physicsSimulator.Gravity[(int)GravityPlane.OffsetVector] = initialGravity;
            CopyGravity();
        }

        public override void Reset()
        {
            base.Reset();
            Instance = this;
            IsOn = true;
            level.physicsSimulator.Gravity[(int)GravityPlane.OffsetVector] = initialGravity;
            previousStates.Clear();
            CopyGravity();
        }

        public override void Update()
        {
            CopyGravity();
            if (!TimeBacktracker.IsActive())
            {
                if (!DoNotUpdateEffect)
                    effect.Factor = Approach(effect.Factor, IsOn ? 1f : 0f);
                effect.AllFactor = Approach(effect.AllFactor, ContainsPlayer ? 1f : 0f);
                previousStates.Push();
            }
            else previousStates.PopAndSet();
        }

        private void CopyGravity()
        {
            Vector2[] gravity = level.physicsSimulator.Gravity;
            Vector2 g = gravity[(int)GravityPlane.OffsetVector];
            bool changed = SetPlane(gravity, CameraAlignmentPlane, g);
            for (int i = 0; i < bodies.Length; i++)
                changed |= SetPlane(gravity, bodies[i].body.gravityPlane, g);
            // Sleeping bodies would not feel the new direction.
            for (int i = 0; changed && i < bodies.Length; i++)
                bodies[i].body.Awake = true;
        }

        private static bool SetPlane(Vector2[] gravity, GravityPlane plane, Vector2 g)
        {
            // The level's own gravity and the offset plane are never overwritten.
            if (plane == GravityPlane.Normal || plane == GravityPlane.OffsetVector || gravity[(int)plane] == g)
                return false;
            gravity[(int)plane] = g;
            return true;
        }

        private static float Approach(float value, float target)
        {
            return MathHelper.Clamp(value + MathHelper.Clamp(target - value, -0.05f, 0.05f), 0f, 1f);
        }
    }
}
