/*
 * A hub-world apple: a small dynamic Farseer circle body that waits disabled at its spawn point
 * and falls once Drop enables it. Update plays a landing sound when the apple slows down sharply,
 * moves it back by HubWorld.Warp1Offset near the spawn tree under the fake-tree conditions, and
 * keeps an apple backtrack history next to the base DynamicBody one. That history is pushed while
 * time runs forward and popped while TimeBacktracker is active. Update also derives Transparency
 * from the hub house basement fade, and Draw applies it to both the shadow and the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using System.Linq;
using TheBridge.Rendering;
using TheBridge.Clock;
using TheBridge.Audio;
using TheBridge.Levels;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Audio.Enums;
using TheBridge.Levels.Hub;
using TheBridge.GameElements;

namespace TheBridge.LevelObjects.SceneryObjects
{
    class Apple : DynamicBody
    {
        public static Vector2 AppleThatFallsOnHeadDrawOffset = new Vector2(20f, 40f);
        private static readonly Vector2 shadowDrawOffsetOverride = new Vector2(-4f, 0f);

        /// <summary>
        /// Shared by all apples as allocation-free offset buffers for Draw, and overwritten on each
        /// call. The one picked must have exactly as many slots as copies drawn, because Draw loops
        /// over its full length.
        /// </summary>
        private static readonly Vector2[] tempSingleV2Array = new Vector2[1];
        private static readonly Vector2[] tempDoubleV2Array = new Vector2[2];

        public Vector2 drawOffsetOverride;
        private readonly int imageIndex;
        private readonly Vector2 initialPosition;
        private readonly Vector2 origin;
        public bool DrawMe;
        public bool IsKilled;
        private readonly AppleBacktrackStateManager previousAppleStates;
        public float Transparency;
        public bool isAppleThatFallsOnHead;

        private long minSoundPlayTime;
        private Vector2 previousAppleVelocity;

        public Apple(Level level, float layerDepth, float layerDepthOffset, int imageIndex, Vector2 initialPosition, GravityPlane gravityPlane, Vector2 drawOffset, Vector2 forcedOrigin)
            : this(level, layerDepth, layerDepthOffset, imageIndex, initialPosition, gravityPlane, drawOffset, forcedOrigin, false)
        {
        }

        /// <summary>
        /// The base gets GravityPlane.Normal, while the body created below uses the gravityPlane
        /// argument. The level must be a HubWorld, because the constructor dereferences it through
        /// an 'as' cast.
        /// </summary>
        public Apple(Level level, float layerDepth, float layerDepthOffset, int imageIndex, Vector2 initialPosition, GravityPlane gravityPlane, Vector2 drawOffset, Vector2 forcedOrigin, bool isAppleThatFallsOnHead)
            : base(level, layerDepth - layerDepthOffset, GravityPlane.Normal, (MovementSoundData)null, 18f, 9f, 9f, 1f, Vector2.Zero, new GenericDBBacktrackStateManager(60, 2031), 0)
        {
            (previousStates as GenericDBBacktrackStateManager).dynamicBody = this;
            this.origin = forcedOrigin;
            this.initialPosition = initialPosition;
            this.imageIndex = imageIndex;
            this.drawOffsetOverride = drawOffset;
            this.isAppleThatFallsOnHead = isAppleThatFallsOnHead;
            body = BodyFactory.CreateBody(level.physicsSimulator, initialPosition, gravityPlane);
            body.BodyType = BodyType.Dynamic;

            body.CreateFixture(new CircleShape(15f, 1f));

            this.previousAppleStates = new AppleBacktrackStateManager(this);

            // Puts the fixture just created in collision group -2. Under Farseer's group rule,
            // fixtures that share a negative group never collide, so apples pass through one
            // another.
            body.FixtureList.Last().CollisionFilter.CollisionGroup = -2;

            (this.level as HubWorld).HubHouse.IgnoreCollisionWith(body);
            // Only the apple that falls on the head is put into its reset pose at construction:
            // disabled, tilted and back at initialPosition.
            if (this.isAppleThatFallsOnHead)
                Reset();

        }

        /// <summary>
        /// Enabling the body hands the apple to the physics simulation; the snap sound's last
        /// argument is randomized between -0.3 and -0.15.
        /// </summary>
        public void Drop()
        {
            body.Enabled = true;
            level.camera.PlaySpatialSound(false, body.Position, SoundType.AppleSnap, 1f, -0.15f - 0.15f * (float)level.random.NextDouble());
        }

        public override void Reset()
        {
            base.Reset();
            IsKilled = false;
            body.Enabled = false;
            DrawMe = true;
            body.Position = initialPosition;
            body.Rotation = 0f;
            body.LinearDamping = 0.8f;
            body.AngularDamping = 30f;
            body.LinearVelocity = Vector2.Zero;
            body.Force = Vector2.Zero;
            body.AngularVelocity = 0f;
            body.Torque = 0f;
            shadow.Scale = 0.8f;

            this.Transparency = 1f;
            if (isAppleThatFallsOnHead)
            {
                body.Rotation = 0.08357553f;
            }
            minSoundPlayTime = GameClock.Now + 2000000L;
            previousAppleVelocity = Vector2.Zero;
            previousAppleStates.Clear();
        }

        /// <summary>
        /// createTrash chooses a total or a soft memory reset on the generic manager. The apple
        /// history is soft-reset and then cleared either way, before the base class clears its own
        /// states.
        /// </summary>
        public override void ClearPreviousBacktrackStates(bool createTrash)
        {
            previousAppleStates.SoftMemoryReset();
            if (createTrash)
            {
                (previousStates as GenericDBBacktrackStateManager).TotalMemoryReset();
            }
            else
            {
                (previousStates as GenericDBBacktrackStateManager).SoftMemoryReset();
            }
            previousAppleStates.Clear();
            base.ClearPreviousBacktrackStates(createTrash);
        }

        public override void Update()
        {
            float lv;
            float vol;
            if (body.Enabled && !IsKilled)
            {
                body.Awake = true;
                if (!TimeBacktracker.IsActive())
                {
                    // This is the change in speed since the last Update, and a drop of more than
                    // 200 counts as an impact. Example: speed 500 then 150 gives lv = -350 and
                    // volume (350 - 200) / 250 = 0.6; a drop of 450 or more plays at full volume.
                    lv = body.LinearVelocity.Length() - previousAppleVelocity.Length();
                    if (GameClock.Now >= minSoundPlayTime && lv < -200)
                    {
                        vol = MathHelper.Clamp((Math.Abs(lv) - 200) / 250f, 0f, 1f);
                        level.camera.PlaySpatialSound(false, body.Position,
                            SoundType.AppleFall, vol, -0.15f - 0.15f * (float)level.random.NextDouble());
                    }

                    previousAppleVelocity = body.LinearVelocity;
                    
                    // Near the spawn tree with the fake tree on, the apple is moved back by
                    // Warp1Offset. This happens once the player is left of x = -4200 (shifted by
                    // Finale.GlobalOffset.X + 4450 on the bridge) and the camera can see the
                    // destination.
                    if (IsCloseToSpawnTree(false) && (this.level as HubWorld).enableFakeTree)
                    {
                        if (GameWorld.player.body.Position.X < -4200f + (HubWorld.IsPlayerOnTheBridge() ? Finale.GlobalOffset.X + 4450 : 0) && level.camera.IsInRange(body.Position - HubWorld.Warp1Offset))
                        {
                            body.Position -= HubWorld.Warp1Offset;
                        }
                    }
                }
                else
                {
                    // While rewinding, the stored velocity follows the body, and landing sounds
                    // stay muted until 800000 GameClock units after the last rewinding frame.
                    previousAppleVelocity = body.LinearVelocity;
                    minSoundPlayTime = GameClock.Now + 800000L;
                }
            }

            if (IsKilled)
                body.Enabled = false;

            base.Update();

            if (!TimeBacktracker.IsActive())
                previousAppleStates.Push();
            else previousAppleStates.PopAndSet();

            float a = (level as HubWorld).HubHouse.BasementTransparency;
            if (body.Enabled && a > 0f && !HubWorld.IsPlayerOnTheBridge())
            {
                Vector2 pos = body.Position + this.drawOffsetOverride + new Vector2(0, isAppleThatFallsOnHead ? 18 : 0);
                // Lerp(0, 1, t) is just t, so with basement fade a the apple is fully opaque while
                // its offset draw position is above y = 500, and fades linearly to 1 - a by y =
                // 600. For example, a = 1 at y = 550 gives 0.5.
                this.Transparency = 1f - a + a * (1f - MathHelper.Clamp(MathHelper.Lerp(0f, 1f, (pos.Y - 500f) / 100f), 0f, 1f));
            }
            else
            {
                this.Transparency = 1f;
            }
        }

        /// <summary>
        /// With checkEnabledOnly the distance is ignored and the result is just whether the body is
        /// disabled. Otherwise it is true within 1000 units (squared 1000000) of (-3000, 280); that
        /// point moves by Finale.GlobalOffset + (4450, 3000) while the player is on the bridge.
        /// </summary>
        public bool IsCloseToSpawnTree(bool checkEnabledOnly)
        {
            if (checkEnabledOnly)
                return !body.Enabled;
            return (body.Position - (new Vector2(-3000f, 280f) + (HubWorld.IsPlayerOnTheBridge() ? Finale.GlobalOffset + new Vector2(4450f, 3000f) : Vector2.Zero))).LengthSquared() < 1000000f;
        }

        public override void Draw()
        {
            if (this.level == null || this.level.camera == null || this.IsKilled || this.Transparency == 0)
                return;
            int count;
            count = 1;
            // This is the same condition as the warp in Update, minus the camera check. When it
            // holds, the apple is drawn twice: at its body and Warp1Offset back from it.
            bool delayWarpX = GameWorld.player.body.Position.X < -4200f + (HubWorld.IsPlayerOnTheBridge() ? Finale.GlobalOffset.X + 4450 : 0) && IsCloseToSpawnTree(false) && (level as HubWorld).enableFakeTree;
            int delayIndex = 0;
            if (delayWarpX)
            {
                delayIndex = count;
                count++;
            }

            Vector2[] vecs = count == 1 ? tempSingleV2Array : tempDoubleV2Array;
            count = 0;
            Vector2 finalDrawOffset = this.drawOffsetOverride + shadowDrawOffsetOverride + new Vector2(0, isAppleThatFallsOnHead ? 18 : 0);
            vecs[count++] = finalDrawOffset;
            if (delayWarpX)
            {
                vecs[count++] = finalDrawOffset - HubWorld.Warp1Offset;
            }
            // The apple is culled only when neither the body position nor, if present, the warped
            // copy's drawn position is in camera range.
            if (!this.level.camera.IsInRange(this.body.Position))
            {
                if (!delayWarpX || !level.camera.IsInRange(body.Position + vecs[delayIndex]))
                {
                    return;
                }
            }

            if (this.body.Enabled || isAppleThatFallsOnHead)
            {
                this.shadow.TransparencyOverride = this.Transparency;
                this.shadow.Draw(vecs);
            }
            if (DrawMe)
            {
                ImageType texImage;
                int index;
                float appleScale;
                // The head apple always uses frame 22 at scale 0.4; other apples use imageIndex at
                // scale 0.5. Either way, the ...1 sheet replaces the ...0 sheet while the player
                // is on the bridge.
                if(isAppleThatFallsOnHead){
                    texImage = HubWorld.IsPlayerOnTheBridge() ? ImageType.GeneralObjects1 : ImageType.GeneralObjects0;
                    index = 22;
                    appleScale = 0.4f;
                }else{
                    texImage = HubWorld.IsPlayerOnTheBridge() ? ImageType.GameObjects1 : ImageType.GameObjects0;
                    index = imageIndex;
                    appleScale = 0.5f;
                }
                for (int i = 0; i < vecs.Length; ++i)
                    Drawer.Draw(TextureStatic.Get(texImage, index), body.Position + vecs[i] - shadowDrawOffsetOverride, TextureStatic.GetClipRectangle(texImage, index), Color.White * Transparency, body.Rotation, origin, appleScale, SpriteEffects.None, LayerDepth);
            }
        }
    }
}
