using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// A circular gravity field. While it is on, every dynamic body that is not disabled for it
    /// gets the points of it that lie in the field, and DynamicBody then replaces its gravity by
    /// GetForce at those points. The field is drawn as a black hole.
    /// </summary>
    class Vortex : LevelObject
    {
        public static Vortex Instance;

        /// <summary>
        /// The pull at the field's edge, the same strength as level gravity.
        /// </summary>
        public float AppliedForce = 500f;
        public Vector2 Center;
        public BlackHoleEffect effect;
        public bool IsOn;
        /// <summary>
        /// When set, the level drives effect.Factor and the vortex leaves it alone.
        /// </summary>
        public bool OverrideDistortionEffectCode;
        public float radiusSquared;

        private readonly HashSet<DynamicBody> disabledBodies = new HashSet<DynamicBody>();
        private readonly bool initiallyOn;
        private readonly VortexBacktrackStateManager previousStates;
        private bool wasOn;

        public Vortex(Level level, Vector2 center, float radius, bool isOn)
            : this(level, center, radius, isOn, true)
        {
        }

        public Vortex(Level level, Vector2 center, float radius, bool isOn, bool updateEffect)
            : base(level, 0f)
        {
            Instance = this;
            Center = center;
            radiusSquared = radius * radius;
            IsOn = initiallyOn = wasOn = isOn;
            OverrideDistortionEffectCode = !updateEffect;
            effect = new BlackHoleEffect(center, radius);
            EffectManager.EffectBank.Add(effect);
            previousStates = new VortexBacktrackStateManager(this);
        }

        public void EnableDynamicBody(DynamicBody body)
        {
            disabledBodies.Remove(body);
        }

        public void DisableDynamicBody(DynamicBody body)
        {
            disabledBodies.Add(body);
        }

        public bool IsInsideRegion(ref Vector2 point)
        {
            return (point - Center).LengthSquared() <= radiusSquared;
        }

        /// <summary>
        /// The acceleration at a point: a pull to the centre and a drag against the given velocity.
        /// </summary>
        public Vector2 GetForce(Vector2 point, Vector2 velocity)
        {
            Vector2 toCenter = Center - point;
            float distance = toCenter.Length();
            if (distance < 1f)
                return -velocity;
            toCenter /= distance;
            return toCenter * AppliedForce - velocity;
        }

        public override void Reset()
        {
            base.Reset();
            Instance = this;
            IsOn = wasOn = initiallyOn;
            if (!OverrideDistortionEffectCode)
                effect.Factor = IsOn ? 1f : 0f;
            previousStates.Clear();
        }

        public override void Update()
        {
            Update(true);
        }

        /// <summary>
        /// Hands the field points to the bodies. With updateEffect the vortex also records or
        /// rewinds its state, fades its effect, plays its sound when switched on and keeps the
        /// effect on the field's place on screen; the physics pre-iterations pass false.
        /// </summary>
        public void Update(bool updateEffect)
        {
            if (updateEffect)
            {
                if (!TimeBacktracker.IsActive())
                {
                    if (!OverrideDistortionEffectCode)
                        effect.Factor = MathHelper.Clamp(effect.Factor + (IsOn ? 0.02f : -0.02f), 0f, 1f);
                    if (IsOn && !wasOn)
                        level.camera.PlaySpatialSound(false, Center, SoundType.CircularGravityField, 1f, 0f);
                    previousStates.Push();
                }
                else previousStates.PopAndSet();
                wasOn = IsOn;
                effect.RefreshPositionAfterWindowResize();
            }

            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody db = level.DynamicBodies[i];
                if (db.body == null)
                    continue;
                db.intersectingRegions.Clear();
                if (!IsOn || !db.body.Enabled || disabledBodies.Contains(db))
                    continue;
                // The body is sampled at its own points: each shape's corners, a circle's centre and rim.
                for (int j = 0; j < db.body.FixtureList.Count; j++)
                {
                    Shape shape = db.body.FixtureList[j].Shape;
                    CircleShape circle = shape as CircleShape;
                    if (circle == null)
                    {
                        foreach (Vector2 vertex in ((PolygonShape)shape).Vertices)
                            AddPoint(db, db.body.Xf.Apply(vertex));
                        continue;
                    }
                    Vector2 centre = db.body.Xf.Apply(circle.Position);
                    AddPoint(db, centre);
                    for (int k = 0; k < 8; k++)
                        AddPoint(db, centre + circle.Radius * new Vector2((float)Math.Cos(k * MathHelper.PiOver4), (float)Math.Sin(k * MathHelper.PiOver4)));
                }
            }
        }

        private void AddPoint(DynamicBody db, Vector2 point)
        {
            if (IsInsideRegion(ref point))
                db.Add(point);
            else
                db.AddUnusedPoint(point);
        }
    }
}
