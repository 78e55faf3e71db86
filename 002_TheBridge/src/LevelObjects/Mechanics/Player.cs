using System;
using System.Collections.Generic;

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Levels.Hub;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.LevelObjects.Mechanics
{
    /// <summary>
    /// The player: walks along the floor of its own gravity, keeps upright, animates by state, is
    /// drawn in, sleeps, wakes and dies. Its history is kept by PlayerBacktrackStateManager and its
    /// corpses by PlayerPosition. Created once, before any level; Reset(Level, ...) enters a level.
    /// </summary>
    class Player : DynamicBody
    {
        #region Fields

        const float HalfWidth = 17f, HalfHeight = 50f;  // collision outline in pixels
        const float WalkSpeed = 220f;                   // pixels per second along the floor
        const float GroundAcceleration = 25f, AirAcceleration = 8f; // per frame
        const float MinFloorUp = 0.3f, MaxStandUp = 0.7f; // cosines of ~73° (floor) and ~45° (slides)
        const long FrameTicks = 416667, SlowFrameTicks = 1000000; // 24 and 10 frames per second
        const long DyingTicks = 15000000, WaitingTicks = 80000000, FootstepTicks = 3500000;

        public static bool CanPlayDrawSoundDueToStartConfig = true;
        public static bool SkipDrawing;
        public static float AutoGravityRotatingCap;

        public PlayerState state;
        public long lastStateSwitch;
        public bool FacingRight = true, previouslyFacingRight = true;
        public float Transparency = 1f;
        public bool canBeginDrawingPlayer;
        public bool AllowSnoring = true, AllowMovement = true, CanRotateGravity = true;
        public bool DiedFacingRight, DeadFromRight;
        public LevelTitle previousLevelInWhichABodyWasCreated;
        public bool DontBacktrack;
        public long LastInVeilTime, nextInversionAllowedTime;
        public bool playerPreviouslyInverted;
        public PlayerRetentionRegion retainingRegion;
        public float positionalOffset;
        public bool IsOnGrass, ImplementDampingHack;

        readonly List<PlayerPosition> deadBodies = new List<PlayerPosition>();
        World bodyWorld;
        Level previousLevel;
        bool grounded, onMovableGround, hasShownLevelOver, fellOff;
        int airFrames;
        float contactAngle;
        Vector2 groundNormal;
        long deathTime, nextFootstepTime, nextSnoreTime;

        #endregion

        public Player()
            : base(null, 0.5f, GravityPlane.Normal, new MovementSoundData(SoundType.Shuffle, SoundType.Land, 400, 150, 600),
                55, 50, 50, 1f, Vector2.Zero, new PlayerBacktrackStateManager(), 100f)
        {
            ((PlayerBacktrackStateManager)previousStates).player = this;
            state = PlayerState.Starting;
        }

        #region Level entry

        /// <summary>
        /// Puts the player into the level's world at the start point, waiting to be drawn. The body is
        /// rebuilt only when the level (its world or title) changed.
        /// </summary>
        public void Reset(Level level, float layerDepth, float rotation, Vector2 position, GravityPlane gravityPlane)
        {
            this.level = level;
            LayerDepth = layerDepth;

            if (body == null || bodyWorld != level.physicsSimulator || previousLevelInWhichABodyWasCreated != level.levelTitle)
            {
                if (body != null)
                    body.Enabled = false; // bodies are never removed from a world

                body = BodyFactory.CreateBody(level.physicsSimulator, position, gravityPlane);
                body.BodyType = BodyType.Dynamic;
                body.UserData = this;
                Vertices outline = new Vertices(new[] { new Vector2(-HalfWidth, -HalfHeight), new Vector2(HalfWidth, -HalfHeight),
                    new Vector2(HalfWidth, HalfHeight - 12), new Vector2(9, HalfHeight), new Vector2(-9, HalfHeight), new Vector2(-HalfWidth, HalfHeight - 12) });
                Fixture fixture = body.CreateFixture(new PolygonShape(outline, 1f));
                fixture.Friction = 1f;
                // Platforms that the player may pass through are in group -2 (Platform.cs).
                fixture.CollisionFilter.CollisionGroup = -2;
                bodyWorld = level.physicsSimulator;
                previousLevelInWhichABodyWasCreated = level.levelTitle;
            }

            body.gravityPlane = gravityPlane;
            body.Position = position;
            body.Rotation = rotation;
            body.LinearVelocity = body.Force = Vector2.Zero;
            body.AngularVelocity = body.Torque = 0f;
            body.Inverted = false;
            body.Enabled = true;
            body.IgnoreGravity = false;
            body.Awake = true;

            // A new level opens on its camera zoom; a restart waits for Level to start the draw-in.
            state = level != previousLevel ? PlayerState.Beginning : PlayerState.WaitingToBeDrawn;
            lastStateSwitch = GameClock.BacktrackNow;
            previousLevel = level;

            FacingRight = previouslyFacingRight = true;
            Transparency = 1f;
            canBeginDrawingPlayer = hasShownLevelOver = fellOff = grounded = false;
            CanRotateGravity = true;
            IsOnGrass = ImplementDampingHack = playerPreviouslyInverted = false;
            retainingRegion = null;
            airFrames = 0;
            contactAngle = 0f;
            nextInversionAllowedTime = nextFootstepTime = nextSnoreTime = 0;
            LastInVeilTime = long.MinValue / 2;
            deathTime = long.MaxValue;
            // A backtrack still held from before the reset must be released before it rewinds.
            DontBacktrack = GameWorld.controller != null && GameWorld.controller.ContainsAsBool(ActionType.Backtrack);
        }

        /// <summary>
        /// Keeps the layer depth given to Reset(Level, ...), which Level.Reset calls just before.
        /// </summary>
        public override void Reset()
        {
            float layerDepth = LayerDepth;
            base.Reset();
            LayerDepth = layerDepth;
        }

        public void StartDrawing()
        {
            canBeginDrawingPlayer = true;

            if (state != PlayerState.WaitingToBeDrawn && state != PlayerState.Beginning && state != PlayerState.Starting)
                return;

            SetState(PlayerState.BeingDrawn);

            if (CanPlayDrawSoundDueToStartConfig && level != null && body != null)
                level.camera.PlaySpatialSound(false, body.Position, SoundType.BeingDrawn, 1f, 0f);

            CanPlayDrawSoundDueToStartConfig = true;
        }

        #endregion

        #region Permissions

        public bool CanMoveEnoughForGravityRotating()
        {
            switch (state)
            {
                case PlayerState.Starting: case PlayerState.Beginning: case PlayerState.WaitingToBeDrawn: case PlayerState.BeingDrawn:
                case PlayerState.Sleeping: case PlayerState.WakingUp: case PlayerState.EnteringDoorway: case PlayerState.Dying:
                case PlayerState.FallingOffMap: case PlayerState.Inactive:
                    return false;
                default:
                    return body != null;
            }
        }

        public bool CanMove()
        {
            return AllowMovement && state != PlayerState.BracingForImpact && CanMoveEnoughForGravityRotating();
        }

        #endregion

        #region Sleeping, waking and death

        public void EnterSleep()
        {
            SetState(PlayerState.Sleeping);

            if (shadow != null)
                shadow.Transparency.Set(1f);
        }

        public void WakeUp()
        {
            if (state != PlayerState.Sleeping)
                return;

            SetState(PlayerState.WakingUp);
            level.camera.PlaySpatialSound(false, body.Position, SoundType.WakeUp, 1f, 0f);
        }

        /// <summary>
        /// Erased by a ball (true) the player plays the dying animation and leaves a corpse; otherwise
        /// he fell out of the level (the region calls this every frame he is in it). Either way the
        /// level-over screen follows after DyingTicks, from which he may rewind.
        /// </summary>
        public void Kill(bool erased)
        {
            if (state == PlayerState.Dying || (fellOff && !erased))
                return;

            ResetDeathTime();

            if (erased)
                SetState(PlayerState.Dying);
            else
                fellOff = true;
        }

        /// <summary>
        /// Every rewind step calls this: a fall is forgotten and the wait of a dying player restarts.
        /// </summary>
        public void ResetDeathTime()
        {
            deathTime = GameClock.Now + DyingTicks;
            hasShownLevelOver = fellOff = false;
        }

        public void ClearDeadBodies()
        {
            deadBodies.Clear();
        }

        void TryFinishDying()
        {
            if ((state != PlayerState.Dying && !fellOff) || hasShownLevelOver || GameClock.Now < deathTime)
                return;

            hasShownLevelOver = true;

            if (state == PlayerState.Dying)
                deadBodies.Add(new PlayerPosition(body.Position, body.Rotation, DiedFacingRight, LayerDepth, DeadFromRight, body.Inverted));

            GameWorld.screens.Add(new LevelOverScreen());
        }

        #endregion

        #region Movement

        Vector2 Down()
        {
            Vector2 down = AverageVector;
            return down.LengthSquared() > 0 ? Vector2.Normalize(down) : Vector2.UnitY;
        }

        /// <summary>
        /// Turns the body so that its feet point along its gravity (rotation 0 is gravity straight down).
        /// Held between walls at both his sides that face each other, as a slot's do (within some 40
        /// degrees, as when he comes into it at a slant), he turns along the slot instead, his feet at
        /// the end nearer them, so that he slides through it rather than wedging; in a V or a corner
        /// he turns with his gravity.
        /// </summary>
        public void TryStand()
        {
            if (body == null)
                return;

            Vector2 down = Down(), right = new Vector2((float)Math.Cos(body.Rotation), (float)Math.Sin(body.Rotation));
            Vector2 leftWall = Vector2.Zero, rightWall = Vector2.Zero;
            for (ContactEdge edge = body.ContactList; edge != null; edge = edge.Next)
            {
                if (!edge.Contact.IsTouching())
                    continue;
                Vector2 normal;
                FixedArray2<Vector2> points;
                edge.Contact.GetWorldManifold(out normal, out points);
                if (Vector2.Dot(normal, points[0] - body.Position) < 0)
                    normal = -normal; // out of the body, towards the wall
                if (Vector2.Dot(normal, right) > 0.7f)
                    rightWall = normal;
                else if (Vector2.Dot(normal, right) < -0.7f)
                    leftWall = normal;
            }
            if (Vector2.Dot(leftWall, rightWall) < -0.75f)
            {
                Vector2 feet = new Vector2(-right.Y, right.X);
                down = new Vector2(leftWall.Y - rightWall.Y, rightWall.X - leftWall.X);
                down *= Math.Sign(Vector2.Dot(down, feet));
            }
            float target = (float)Math.Atan2(-down.X, down.Y);
            body.AngularVelocity = MathHelper.WrapAngle(target - body.Rotation) * 10f;
        }

        /// <summary>
        /// Finds the flattest touching floor below the body's centre.
        /// </summary>
        void FindGround(Vector2 down)
        {
            float best = -1f;
            groundNormal = -down;
            onMovableGround = false;

            for (ContactEdge edge = body.ContactList; edge != null; edge = edge.Next)
            {
                if (edge.Other.IgnorePlayerAngleContact || !edge.Contact.IsTouching())
                    continue;

                Vector2 normal;
                FixedArray2<Vector2> points;
                edge.Contact.GetWorldManifold(out normal, out points);

                if (Vector2.Dot(points[0] - body.Position, down) <= 0)
                    continue; // a wall or ceiling contact above the centre

                if (Vector2.Dot(normal, down) > 0)
                    normal = -normal;

                float up = -Vector2.Dot(normal, down);
                if (up > best)
                {
                    best = up;
                    groundNormal = normal;
                    onMovableGround = !edge.Other.IsStatic;
                }
            }

            grounded = best > MinFloorUp || retainingRegion != null;
            airFrames = grounded ? 0 : airFrames + 1;

            Vector2 upVector = -down;
            float target = grounded ? (float)Math.Atan2(upVector.X * groundNormal.Y - upVector.Y * groundNormal.X, Vector2.Dot(upVector, groundNormal)) : 0f;
            contactAngle += (target - contactAngle) * 0.2f;
        }

        void Move()
        {
            // A retention region holds his down at the angle to its focal point that he entered with,
            // turned by its triggers' turn; his body is pulled that way instead of by his plane's gravity.
            PlayerRetentionRegion held = retainingRegion;
            if (held != null)
            {
                Vector2 gravity = AverageVector;
                float angle = MathHelper.Clamp(held.InitialOffsetAngle + held.RotatedOffsetAngle, -held.MaxAllowableAngle, held.MaxAllowableAngle);
                AverageVector = Vector2.Transform(Vector2.Normalize(held.RadialFocalPoint - body.Position), Matrix.CreateRotationZ(angle)) * gravity.Length();
                body.ApplyForce((AverageVector - gravity) * body.Mass);
                held.HasSnapped = true;
            }
            Vector2 down = Down();
            FindGround(down);

            float input = CanMove() && GameWorld.controller != null ? GameWorld.controller.Contains(ActionType.MoveHorizontal) : 0f;
            if (input == 0 && CanMove() && GameWorld.controller != null && GameWorld.controller.TouchManager != null)
            {
                // Touching the world walks toward the touch (the manager answers -1.2345678e7 for none).
                Vector2 touch = GameWorld.controller.TouchManager.GetMostRecentWorldTouchPoint();
                float side = Vector2.Dot(touch - body.Position, new Vector2(down.Y, -down.X));
                if (touch.X != -1.2345678e7f && Math.Abs(side) > HalfWidth)
                    input = Math.Sign(side);
            }
            bool steep = grounded && -Vector2.Dot(groundNormal, down) < MaxStandUp && retainingRegion == null;
            // Walking feet don't grip a body that moves, so he walks on one as rough as World4Level6's
            // block (friction 1000.4) too; standing still he grips and rides it.
            body.FixtureList[0].Friction = grounded && !steep && input != 0 && onMovableGround ? 0f : 1f;

            if (input != 0)
            {
                FacingRight = input > 0;
                Level.HasEverWalked = true;
            }

            // Along the floor while standing, else along the player's own right.
            Vector2 along = grounded ? new Vector2(-groundNormal.Y, groundNormal.X) : new Vector2(down.Y, -down.X);
            float speed = Vector2.Dot(body.LinearVelocity, along);
            float target = input * WalkSpeed;

            if (!steep && (input != 0 || grounded))
            {
                float acceleration = grounded ? GroundAcceleration : AirAcceleration;
                float change = MathHelper.Clamp(target - speed, -acceleration, acceleration);
                // In the air only speeds below the walk speed are added; a fall keeps its momentum.
                if (grounded || Math.Abs(speed + change) < Math.Abs(speed) || Math.Abs(speed) < WalkSpeed)
                    body.LinearVelocity += along * change;
            }

            body.LinearDamping = ImplementDampingHack ? 1.5f : 0f;

            if (state != PlayerState.Idle && state != PlayerState.Walking && state != PlayerState.Trudging &&
                state != PlayerState.Waiting && state != PlayerState.Sliding && state != PlayerState.Falling)
                return;

            if (!grounded && airFrames > 6)
                SetState(PlayerState.Falling);
            else if (!grounded)
                return;
            else if (steep || (input == 0 && Math.Abs(speed) > WalkSpeed * 1.2f))
                SetState(PlayerState.Sliding);
            else if (input != 0)
                SetState(Vector2.Dot(along * input, -down) > 0.15f ? PlayerState.Trudging : PlayerState.Walking);
            else if (state == PlayerState.Waiting)
            {
                if (GetFrameIndex() >= TextureStatic.GetFrames(ImageType.ColorWaiting))
                    SetState(PlayerState.Idle);
            }
            else if (state != PlayerState.Idle)
                SetState(PlayerState.Idle);
            else if (GameClock.BacktrackNow - lastStateSwitch > WaitingTicks)
                SetState(PlayerState.Waiting);
        }

        #endregion

        #region Update

        void SetState(PlayerState newState)
        {
            if (state == newState)
                return;

            if (level != null && body != null && (newState == PlayerState.Waiting || state == PlayerState.Waiting))
                level.camera.PlaySpatialSound(false, body.Position, newState == PlayerState.Waiting ? SoundType.PocketReachIn : SoundType.PocketReachOut, 0.4f, 0f);

            state = newState;
            lastStateSwitch = GameClock.BacktrackNow;
        }

        public override void Update()
        {
            if (body == null || level == null)
                return;

            if (!TimeBacktracker.IsActive())
            {
                Move();
                UpdateTimedStates();
                PlaySounds();
                TryStand();
                TryFinishDying();

                if (VeilCameraOverride.IsActive)
                    LastInVeilTime = GameClock.BacktrackNow;
            }

            soundData.MovingSound = IsOnGrass ? SoundType.ShuffleGrass : SoundType.Shuffle;
            soundData.StopSound = IsOnGrass ? SoundType.LandGrass : SoundType.Land;

            for (int i = 0; i < deadBodies.Count; i++)
                deadBodies[i].Update(level);

            previouslyFacingRight = FacingRight;
            retainingRegion = null;

            base.Update();
        }

        void UpdateTimedStates()
        {
            if (state == PlayerState.Beginning && level.camera != null && !level.camera.IsCinematicCameraRunning())
                StartDrawing();
            else if ((state == PlayerState.BeingDrawn && GetFrameIndex() >= TextureStatic.GetFrames(ImageType.PlayerDrawnWhite)) ||
                (state == PlayerState.WakingUp && GetFrameIndex() >= TextureStatic.GetFrames(WakingImage())))
            {
                SetState(PlayerState.Idle);
                shadow.Transparency.GoTo(1f, 0.5f);

                // Play begins: history is recorded from here on (Level.Reset stops it).
                if (this == GameWorld.player)
                    TimeBacktracker.Reset();
            }
        }

        void PlaySounds()
        {
            if (FacingRight != previouslyFacingRight)
                level.camera.PlaySpatialSound(false, body.Position, SoundType.ClothRustle, 0.3f, 0f);

            if ((state == PlayerState.Walking || state == PlayerState.Trudging) && GameClock.Now >= nextFootstepTime)
            {
                level.camera.PlaySpatialSound(false, body.Position, IsOnGrass ? SoundType.FootstepGrass : SoundType.Footstep,
                    state == PlayerState.Trudging ? 0.5f : 0.8f, (float)level.random.NextDouble() * 0.1f - 0.05f);
                nextFootstepTime = GameClock.Now + (state == PlayerState.Trudging ? FootstepTicks * 3 / 2 : FootstepTicks);
            }

            if (state == PlayerState.Sleeping && AllowSnoring && GameClock.Now >= nextSnoreTime)
            {
                AudioManager.SoundInformation? snore = level.camera.PlaySpatialSound(true, body.Position, SoundType.Snore, 0.5f, 0f);
                nextSnoreTime = GameClock.Now + (snore.HasValue ? snore.Value.SoundEffect.Duration.Ticks : 0) + 20000000;
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Running frame of the current state's animation, counted from the last state switch on the
        /// rewindable clock; callers take it modulo the sheet's frame count.
        /// </summary>
        public int GetFrameIndex()
        {
            long ticks = state == PlayerState.Sleeping || state == PlayerState.WakingUp ? SlowFrameTicks : FrameTicks;
            return (int)(Math.Max(0, GameClock.BacktrackNow - lastStateSwitch) / ticks);
        }

        public float GetContactAngle()
        {
            return contactAngle;
        }

        /// <summary>
        /// Offset from body.Position to the sprite's visual centre.
        /// </summary>
        public Vector2 GetDrawOffset()
        {
            return Down() * (positionalOffset + (state == PlayerState.Sleeping ? 30f : 0f));
        }

        public Vector2 GetLeftPRRTestPoint()
        {
            Vector2 down = Down();
            return body.Position - new Vector2(down.Y, -down.X) * (HalfWidth + 25f);
        }

        public Vector2 GetRightPRRTestPoint()
        {
            Vector2 down = Down();
            return body.Position + new Vector2(down.Y, -down.X) * (HalfWidth + 25f);
        }

        static ImageType WakingImage()
        {
            return HubWorld.IsPlayerOnTheBridge() ? ImageType.PlayerWakesUpNearHub : ImageType.PlayerWakesUpOnTree;
        }

        static ImageType GetImage(PlayerState state, ref int frame)
        {
            switch (state)
            {
                case PlayerState.Walking: return ImageType.PlayerWalkingColor;
                case PlayerState.Trudging: return ImageType.PlayerTrudgingColor;
                case PlayerState.Sliding: return ImageType.PlayerSlidingColor;
                case PlayerState.Falling: case PlayerState.FallingOffMap: case PlayerState.BracingForImpact: return ImageType.PlayerFallingColor;
                case PlayerState.Waiting: return ImageType.ColorWaiting;
                case PlayerState.Sleeping: return HubWorld.IsPlayerOnTheBridge() ? ImageType.PlayerSleepingColor : ImageType.PlayerSleeping;
                case PlayerState.WakingUp:
                    frame = Math.Min(frame, TextureStatic.GetFrames(WakingImage()) - 1);
                    return WakingImage();
                case PlayerState.BeingDrawn: case PlayerState.Dying:
                    // Drawn in line by line; erased by running the same sheet backwards.
                    int last = TextureStatic.GetFrames(ImageType.PlayerDrawnWhite) - 1;
                    frame = state == PlayerState.BeingDrawn ? Math.Min(frame, last) : Math.Max(0, last - frame);
                    return ImageType.PlayerDrawnWhite;
                case PlayerState.Starting: case PlayerState.Beginning: case PlayerState.WaitingToBeDrawn: return ImageType.Blank;
                default: return ImageType.PlayerIdleColor;
            }
        }

        void DrawSprite(PlayerState state, int frame, Vector2 position, float rotation, bool facingRight, float alpha, float layerDepth)
        {
            ImageType image = GetImage(state, ref frame);
            if (image == ImageType.Blank || alpha <= 0)
                return;

            Drawer.Draw(TextureStatic.Get(image, frame), position, TextureStatic.GetClipRectangle(image, frame), Color.White * alpha, rotation,
                facingRight ? TextureStatic.GetOrigin(image, frame) : TextureStatic.GetOriginFlipped(image, frame), 0.5f,
                facingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally, layerDepth);
        }

        public override void Draw()
        {
            if (body == null || level == null)
                return;

            // Corpses stand where they were erased, turned toward what erased them.
            for (int i = 0; i < deadBodies.Count; i++)
            {
                PlayerPosition dead = deadBodies[i];
                DrawSprite(PlayerState.Idle, 0, dead.Position, dead.Rotation, dead.FacingRight ^ dead.DeadFromRight, 0.35f, dead.LayerDepth);
            }

            if (SkipDrawing)
                return;

            base.Draw();

            if (!level.camera.IsInRange(body.Position))
                return;

            Vector2 offset = Down() * positionalOffset;
            DrawSprite(state, GetFrameIndex(), body.Position + offset, body.Rotation + contactAngle * 0.5f, FacingRight, Transparency, LayerDepth);

            // Rewind trails, oldest first, each twice as opaque as the one before.
            float alpha = 1 / (float)Math.Pow(2, motionBlurStates.Count);
            for (int i = 0; i < motionBlurStates.Count; i++, alpha *= 2)
            {
                BodyState trail = motionBlurStates.ElementAt(i);
                DrawSprite(trail.State, trail.DrawFrame, trail.Position + offset, trail.Rotation + trail.ContactAngle * 0.5f, trail.FacingRight,
                    alpha * Transparency, Math.Min(trail.LayerDepth, LayerDepth) - 0.00001f * (motionBlurStates.Count - i));
            }
        }

        #endregion
    }
}
