using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.Mechanics
{
    /// <summary>
    /// A pressure button. Its body is the cap, held up by ApplyUpForce and kept on the button's
    /// axis between its rest and pressed positions; buttonBody is the static housing under it.
    /// Pushing the cap down past the press point runs every delegate's active action, letting it
    /// rise again runs their inactive action. Levels add it to LevelObjects alone: it is no
    /// DynamicBody, whose indices Level.Reset hands out in LevelObjects order.
    /// </summary>
    class Button : PhysicalBody
    {
        public Body buttonBody;
        /// <summary>
        /// The upward force on the cap beyond what cancels its own weight.
        /// </summary>
        public float ButtonUpForceDelta = 27000f;
        /// <summary>
        /// The frictionless inner walls of the housing, when the button has them.
        /// </summary>
        public List<Fixture> SmoothInsideFixtures = new List<Fixture>();
        public float Transparency = 1f;
        public Vector2 drawOffset;

        /// <summary>
        /// Whether other bodies' shadows fall on the button.
        /// </summary>
        public bool UseShadow
        {
            get { return !IsShadowIgnored; }
            set { IsShadowIgnored = !value; }
        }

        private readonly ILevelActionDelegate[] actions;
        private readonly ImageType back;
        private readonly ImageType front;
        private readonly ImageType middle;
        private readonly float pressedOffset;
        private readonly float restOffset;
        private readonly float scale;
        private readonly Vector2 up;
        private bool isPressed;
        /// <summary>
        /// The cap's offset along the axis and its speed, one entry a frame, for rewinding.
        /// </summary>
        private readonly List<Vector2> previousStates = new List<Vector2>();
        private const int MaxPreviousStates = 8125;

        public Button(Level level, float layerDepth, ILevelActionDelegate[] actions, Vector2 position, float rotation, ImageType front, ImageType back, ImageType middle)
            : this(level, layerDepth, actions, position, rotation, front, back, middle, 1f)
        {
        }

        public Button(Level level, float layerDepth, ILevelActionDelegate[] actions, Vector2 position, float rotation, ImageType front, ImageType back, ImageType middle, float scale)
            : this(level, layerDepth, actions, position, rotation, front, back, middle, scale, false)
        {
        }

        public Button(Level level, float layerDepth, ILevelActionDelegate[] actions, Vector2 position, float rotation, ImageType front, ImageType back, ImageType middle, float scale, bool smoothInside)
            : this(level, layerDepth, actions, position, rotation, front, back, middle, scale, smoothInside, 0.5f)
        {
        }

        /// <param name="smoothInside">The housing's inner walls are frictionless and listed in SmoothInsideFixtures.</param>
        /// <param name="pressFraction">How far down its travel the cap must go to count as pressed.</param>
        public Button(Level level, float layerDepth, ILevelActionDelegate[] actions, Vector2 position, float rotation, ImageType front, ImageType back, ImageType middle, float scale, bool smoothInside, float pressFraction)
            : base(level, layerDepth)
        {
            this.actions = actions;
            this.front = front;
            this.back = back;
            this.middle = middle;
            this.scale = scale;
            up = new Vector2((float)System.Math.Sin(rotation), -(float)System.Math.Cos(rotation));

            // Housing, in its own frame where up is -Y: a floor plate and two side walls as high as
            // the pressed cap, around a 60 by 16 cap that travels 14 (times scale).
            float capHalfWidth = 30f * scale, capHalfHeight = 8f * scale, travel = 14f * scale, wall = 6f * scale;
            restOffset = capHalfHeight + travel;
            pressedOffset = restOffset - travel * pressFraction;
            buttonBody = BodyFactory.CreateBody(level.physicsSimulator, position, GravityPlane.Normal);
            buttonBody.BodyType = BodyType.Static;
            AddBox(buttonBody, capHalfWidth + wall, wall / 2, new Vector2(0, wall / 2));
            for (int side = -1; side <= 1; side += 2)
            {
                Fixture f = AddBox(buttonBody, wall / 2, capHalfHeight, new Vector2(side * (capHalfWidth + wall / 2), -capHalfHeight));
                if (smoothInside)
                {
                    f.Friction = 0f;
                    SmoothInsideFixtures.Add(f);
                }
            }
            buttonBody.Rotation = rotation;
            buttonBody.UserData = this;

            body = BodyFactory.CreateBody(level.physicsSimulator, position + up * restOffset, GravityPlane.Normal);
            body.BodyType = BodyType.Dynamic;
            AddBox(body, capHalfWidth - 1f, capHalfHeight, Vector2.Zero);
            body.Rotation = rotation;
            body.LinearDamping = 1f;
            body.UserData = this;
        }

        private static Fixture AddBox(Body target, float halfWidth, float halfHeight, Vector2 offset)
        {
            Vertices box = PolygonTools.CreateRectangle(halfWidth, halfHeight);
            box.Translate(ref offset);
            return target.CreateFixture(new PolygonShape(box, 1f));
        }

        private float CapOffset()
        {
            return Vector2.Dot(body.Position - buttonBody.Position, up);
        }

        public bool ButtonIsUp()
        {
            return !isPressed;
        }

        /// <summary>
        /// Keeps the cap on the axis, not above its rest position, and pushes it up. Runs before
        /// each physics step.
        /// </summary>
        public void ApplyUpForce()
        {
            if (body.IsStatic)
                return;
            float offset = CapOffset();
            float speed = Vector2.Dot(body.LinearVelocity, up);
            if (offset >= restOffset)
            {
                offset = restOffset;
                if (speed > 0) speed = 0;
            }
            body.Position = buttonBody.Position + up * offset;
            body.Rotation = buttonBody.Rotation;
            body.LinearVelocity = up * speed;
            body.AngularVelocity = 0;
            Vector2 gravity = level.physicsSimulator.Gravity[(int)body.gravityPlane];
            body.ApplyForce(up * (ButtonUpForceDelta - Vector2.Dot(gravity, up) * body.Mass));
        }

        /// <summary>
        /// The cap is frozen while the player is close and not standing upright to the button, so
        /// walking against it at an angle does not press it.
        /// </summary>
        public void SetButtonStaticIfPlayerIsNearAndAngled(Player player)
        {
            Vector2 playerUp = -player.AverageVector;
            bool near = (player.body.Position - body.Position).LengthSquared() < 10000f * scale * scale;
            bool angled = playerUp != Vector2.Zero && Vector2.Dot(Vector2.Normalize(playerUp), up) < 0.7071f;
            body.IsStatic = near && angled;
        }

        public override void IgnoreCollisionWith(Body other)
        {
            base.IgnoreCollisionWith(other);
            SetHousingCollision(other, true);
        }

        public override void ResetCollisionWith(Body other)
        {
            base.ResetCollisionWith(other);
            SetHousingCollision(other, false);
        }

        private void SetHousingCollision(Body other, bool ignore)
        {
            if (buttonBody == null || other == null)
                return;
            for (int i = 0; i < buttonBody.FixtureList.Count; i++)
            {
                for (int j = 0; j < other.FixtureList.Count; j++)
                {
                    Fixture a = buttonBody.FixtureList[i], b = other.FixtureList[j];
                    if (ignore)
                    {
                        a.CollisionFilter.IgnoreCollisionWith(b);
                        b.CollisionFilter.IgnoreCollisionWith(a);
                    }
                    else
                    {
                        a.CollisionFilter.RestoreCollisionWith(b);
                        b.CollisionFilter.RestoreCollisionWith(a);
                    }
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            previousStates.Clear();
            body.IsStatic = false;
            body.Position = buttonBody.Position + up * restOffset;
            body.Rotation = buttonBody.Rotation;
            body.LinearVelocity = Vector2.Zero;
            body.AngularVelocity = 0;
            isPressed = false;
        }

        public override void Update()
        {
            base.Update();
            if (TimeBacktracker.HasInitiallized)
            {
                if (!TimeBacktracker.IsActive())
                {
                    if (previousStates.Count == MaxPreviousStates)
                        previousStates.RemoveAt(0);
                    previousStates.Add(new Vector2(CapOffset(), Vector2.Dot(body.LinearVelocity, up)));
                }
                else if (previousStates.Count > 0)
                {
                    Vector2 state = previousStates[previousStates.Count - 1];
                    previousStates.RemoveAt(previousStates.Count - 1);
                    body.Position = buttonBody.Position + up * state.X;
                    body.LinearVelocity = up * state.Y;
                }
            }
            bool pressed = CapOffset() < pressedOffset;
            // While rewinding the cap's history moves it, and the delegates' targets rewind
            // themselves, so the actions only run in normal play.
            if (!TimeBacktracker.IsActive())
            {
                if (pressed && !isPressed)
                {
                    level.camera.PlaySpatialSound(false, body.Position, SoundType.ButtonPress, 1f, 0f);
                    for (int i = 0; i < actions.Length; i++)
                        actions[i].DoWhenActive();
                }
                else if (!pressed && isPressed)
                {
                    for (int i = 0; i < actions.Length; i++)
                        actions[i].DoWhenNotActive();
                }
                ApplyUpForce();
            }
            isPressed = pressed;
        }

        public override void Draw()
        {
            if (Transparency == 0 || !level.camera.IsInRange(body.Position))
                return;
            Color color = Color.White * Transparency;
            Drawer.Draw(TextureStatic.Get(back), buttonBody.Position + drawOffset, TextureStatic.GetClipRectangle(back, 0), color, buttonBody.Rotation, TextureStatic.GetOrigin(back, 0), 0.5f * scale, SpriteEffects.None, LayerDepth);
            Drawer.Draw(TextureStatic.Get(middle), body.Position + drawOffset, TextureStatic.GetClipRectangle(middle, 0), color, body.Rotation, TextureStatic.GetOrigin(middle, 0), 0.5f * scale, SpriteEffects.None, LayerDepth + 0.000001f);
            Drawer.Draw(TextureStatic.Get(front), buttonBody.Position + drawOffset, TextureStatic.GetClipRectangle(front, 0), color, buttonBody.Rotation, TextureStatic.GetOrigin(front, 0), 0.5f * scale, SpriteEffects.None, LayerDepth + 0.000002f);
        }
    }
}
