/*
 * Spawns raindrops on a line upstream of the camera along one gravity plane, moves them each
 * Update and draws them. Drops are pooled: finished ones go onto deadDrops and are reset and
 * reused. Drops that take the manager's own layer depth can collide with static copies of level
 * bodies held in a private physics world, and a hit turns them into splashes on the surface.
 * During time backtracking, spawn points are mirrored through the camera centre and velocity is
 * reversed, so the rain runs upward.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.LevelObjects.Gravity;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace TheBridge.LevelObjects.Mechanics
{
    class RaindropManager : LevelObject
    {
        /// <summary>
        /// When true, no private world is created and no drop is tested for hits.
        /// </summary>
        readonly bool IgnoreCollisionChecking;
        readonly List<Raindrop> activeDrops;
        /// <summary>
        /// Pool of unused drops, taken before any new drop is allocated.
        /// </summary>
        readonly Stack<Raindrop> deadDrops;
        readonly GravityPlane gravityPlane;
        readonly ContainingArea levelBounds;
        /// <summary>
        /// Holds only the static copies made by AddBodyForRainCollision; it is null when collision
        /// checking is off.
        /// </summary>
        readonly World personalPhysicsSimulator;
        readonly float radiusMultiplierForSpawnWindow, spawnRateMultiplier;
        /// <summary>
        /// Middle-layer drops still to be tested for hits; each of them is also in activeDrops.
        /// </summary>
        readonly List<Raindrop> testPointDrops;
        /// <summary>
        /// Zero disables this override. Otherwise, middle-layer drops whose fall direction is
        /// within 90 degrees of it get a low layer depth.
        /// </summary>
        public Vector2 ForceLowLDIfInThisDirection;
        /// <summary>
        /// BacktrackNow time at which the next drop is due.
        /// </summary>
        long nextAddTime;
        long timeBetweenDrops;
        /// <summary>
        /// When true, drops only use the depth groups near 0.04 and 0.985, never the manager's own
        /// depth.
        /// </summary>
        public bool UseTopAndBottomLayerDepthsButNotMiddle;

        public RaindropManager(Level level, float layerDepth, GravityPlane gravityPlane, float radiusMultiplierForSpawnWindow, bool ignoreCollisionChecking, ContainingArea levelBounds)
            : this(level, layerDepth, gravityPlane, radiusMultiplierForSpawnWindow, ignoreCollisionChecking, levelBounds, 1)
        {
        }

        public RaindropManager(Level level, float layerDepth, GravityPlane gravityPlane, float radiusMultiplierForSpawnWindow, bool ignoreCollisionChecking, ContainingArea levelBounds, float spawnRateMultiplier)
            : base(level, layerDepth)
        {
            this.spawnRateMultiplier = spawnRateMultiplier;
            this.gravityPlane = gravityPlane;
            this.radiusMultiplierForSpawnWindow = radiusMultiplierForSpawnWindow;
            testPointDrops = new List<Raindrop>(600);
            activeDrops = new List<Raindrop>(1000);
            deadDrops = new Stack<Raindrop>(5000);
            IgnoreCollisionChecking = ignoreCollisionChecking;
            this.levelBounds = levelBounds;
            ForceLowLDIfInThisDirection = Vector2.Zero;
            UseTopAndBottomLayerDepthsButNotMiddle = false;
            if (!ignoreCollisionChecking)
            {
                personalPhysicsSimulator = new World(level.physicsSimulator.Gravity);
            }
        }

        /// <summary>
        /// Copies the body's position, rotation and fixture shapes into a static body in the
        /// private world so drops can hit it. It only works with collision checking on, since the
        /// world exists only then.
        /// </summary>
        public void AddBodyForRainCollision(Body body)
        {
            Body newBody = BodyFactory.CreateBody(personalPhysicsSimulator, body.Position, body.gravityPlane);
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                newBody.CreateFixture(body.FixtureList[i].Shape);
            }
            newBody.Rotation = body.Rotation;
            newBody.IsStatic = true;
            newBody.Enabled = true;
        }

        public override void Reset()
        {
            base.Reset();
            nextAddTime = 0;
            timeBetweenDrops = 1000000L;
            // Returns every active drop to the pool.
            while (activeDrops.Count > 0)
            {
                deadDrops.Push(activeDrops[activeDrops.Count - 1]);
                activeDrops.RemoveAt(activeDrops.Count - 1);
            }
            if (personalPhysicsSimulator != null)
            {
                personalPhysicsSimulator.Step(1/60f);
            }
            float timeTillNextRainDrop = 0;
            // Warm-up of 300 updates so rain already fills the view. timeTillNextRainDrop grows by
            // 1.8 at each trigger, so nextAddTime is forced to 0 at i = 0, 2, 4, 6, 8, 9 and so
            // on, making a spawn due on those passes.
            for (int i = 0; i < 300; i++)
            {
                if (i >= timeTillNextRainDrop)
                {
                    timeTillNextRainDrop += 1.8f;
                    nextAddTime = 0;
                }
                Update();
            }
        }

        public override void Update()
        {
            base.Update();

            // The gap between drops is 100000 with the player in the gravity plane controller and
            // 300000 otherwise, times spawnRateMultiplier, and quartered when running smoothly.
            // With a multiplier of 1, the player present and smooth running, that gives 25000.
            timeBetweenDrops = (long)(spawnRateMultiplier * ((GravityPlaneController.ContainsPlayer) ? 100000 : 300000));
            if (GameWorld.IsRunningSmoothly())
            {
                timeBetweenDrops /= 4;
            }
            if (GameClock.BacktrackNow >= nextAddTime)
            {
                // Dividing by the backtrack speed keeps spawning in step with a faster clock; at
                // speed 2, a 25000 gap becomes 12500.
                nextAddTime += (long) (timeBetweenDrops/TimeBacktracker.GetBacktrackSpeed());
                var dir = (level.physicsSimulator.Gravity[(int)gravityPlane]*.002f);
                Vector2 a = RotationHelper.GetOrthogonal(ref dir);
                // The spawn line sits against gravity from the camera centre and spans across the
                // fall direction. Its reach is the camera's bounding radius plus 50, scaled by
                // radiusMultiplierForSpawnWindow, and a random point along it is chosen.
                float radius = level.camera.BoundingCircleRadius + 10.0F * 5;
                radius *= radiusMultiplierForSpawnWindow;
                Vector2 start = level.camera.AABBCenter - (dir * radius);
                Vector2 obj1 = start + (a * radius);
                Vector2 obj2 = start - (a * radius);
                Vector2.Lerp(ref obj1, ref obj2, (float) level.random.NextDouble(), out start);

                if (TimeBacktracker.IsActive())
                {
                    // Reflected through the camera centre, so during backtracking drops start on
                    // the downstream side and rise.
                    start = (level.camera.AABBCenter*2) - start;
                }

                // Next(n) gives 0 to n-1. Cases 1-3 use depths near 0.04, cases 4-6 depths near
                // 0.985, and any other value the manager's depth. With collisions off (n = 4), the
                // 0.985 group never occurs; with n = 10, the values 0 and 7-9 give the manager's
                // depth. In the two-group mode, and while backtracking with collisions on, n = 6
                // shifted by one gives 1-6, so no middle drop spawns.
                int topBottomCenter = IgnoreCollisionChecking ? 4 : 10;
                bool isCenter = false;
                if (UseTopAndBottomLayerDepthsButNotMiddle || TimeBacktracker.IsActive() && !IgnoreCollisionChecking)
                {
                    topBottomCenter = 6;
                }
                int layerType = level.random.Next(topBottomCenter);
                if (UseTopAndBottomLayerDepthsButNotMiddle || TimeBacktracker.IsActive() && !IgnoreCollisionChecking)
                {
                    layerType += 1;
                }
                float dropLayerDepth;
                // Each case picks a speed, stored in radius and used by the drop as both speed and
                // size, plus a layer depth. For example, case 5 gives a speed between about 0.0833
                // and 0.1011 at depth .9850001, so drops in the 0.985 group fall faster and look
                // larger.
                switch (layerType)
                {
                    case 1:
                        radius = (float) level.random.NextDouble()*.000421875f + .046453126f;
                        dropLayerDepth = .04f;
                        break;
                    case 2:
                        radius = (float) level.random.NextDouble()*.005625f + .046875f;
                        dropLayerDepth = .0400001f;
                        break;
                    case 3:
                        radius = (float) level.random.NextDouble()*.0075f + .0525f;
                        dropLayerDepth = .0400001f;
                        break;
                    case 4:
                        radius = (float) level.random.NextDouble()*.01333333f + .07f;
                        dropLayerDepth = .985f;
                        break;
                    case 5:
                        radius = (float) level.random.NextDouble()*.01777777f + .083333336f;
                        dropLayerDepth = .9850001f;
                        break;
                    case 6:
                        radius = (float) level.random.NextDouble()*.023703704f + .10703704f;
                        dropLayerDepth = .9850001f;
                        break;
                    default:
                        radius = (float) level.random.NextDouble()*.01f + .06f;
                        dropLayerDepth = LayerDepth;
                        isCenter = true;
                        break;
                }

                // Middle-layer drops falling within 90 degrees of ForceLowLDIfInThisDirection are
                // moved to a low layer depth.
                if (isCenter && !ForceLowLDIfInThisDirection.Equals(Vector2.Zero))
                {
                    if (RotationHelper.AngleDifference(ForceLowLDIfInThisDirection, dir) < Math.PI/2)
                    {
                        dropLayerDepth = .0500002f;
                    }
                }

                Raindrop drop;
                // A pooled drop is reused when one is available.
                if (deadDrops.Count > 0)
                {
                    drop = deadDrops.Pop();
                    drop.Reset(start, radius, dropLayerDepth);
                    activeDrops.Add(drop);
                }
                else
                {
                    activeDrops.Add(drop = new Raindrop(start, radius, dropLayerDepth));
                }

                // Only middle-layer drops are tested for hits.
                if (isCenter)
                {
                    testPointDrops.Add(drop);
                }

                if (TimeBacktracker.IsActive())
                {
                    // A drop created during backtracking is dated one MaxFallTime back, so it is
                    // recycled once the rewinding clock passes that date. It is also kept out of
                    // hit tests.
                    drop.CreationTime = GameClock.BacktrackNow - (50000000);
                    drop.CreatedDuringBacktracking = true;
                }
            }
            Vector2 velocityDirection = level.physicsSimulator.Gravity[(int) gravityPlane];
            // Drops move back along gravity, faster at higher backtrack speeds.
            if (TimeBacktracker.IsActive())
            {
                velocityDirection *= -TimeBacktracker.GetBacktrackSpeed();
            }
            for (int i = 0; i < activeDrops.Count; i++)
            {
                activeDrops[i].Update(ref velocityDirection);
            }
            if (!IgnoreCollisionChecking)
            {
                if (!TimeBacktracker.IsActive())
                {
                    // The loop runs backwards so RemoveAt does not skip entries.
                    for (int i = testPointDrops.Count - 1; i >= 0; i--)
                    {
                        Raindrop drop = testPointDrops[i];
                        if (drop.ShouldRecycleDrop())
                        {
                            // A recyclable drop leaves the test list here and leaves the active
                            // list in the loop below.
                            testPointDrops.RemoveAt(i);
                        }
                        else if (drop.RemovedTime == -1 && !drop.CreatedDuringBacktracking && levelBounds.Contains(ref drop.Position))
                        {
                            // A hit requires the drop to be inside a fixture of the private world.
                            Fixture fix = personalPhysicsSimulator.TestPoint(ref drop.Position);
                            if (fix != null)
                            {
                                // Casts a ray from one gravity step behind the drop to its
                                // position. The drop is then moved to where the ray meets the
                                // surface, and its splash angle is the surface normal turned back
                                // a quarter circle.
                                RayCastInput input;
                                input.Point1 = drop.Position - velocityDirection;
                                input.Point2 = drop.Position;
                                input.MaxFraction = 1.0f;
                                RayCastOutput output;
                                fix.RayCast(out output, ref input, 0);
                                drop.Position = input.Point1 + (velocityDirection*output.Fraction);
                                drop.LastDropAngle = RotationHelper.Vector2ToAngle(output.Normal.X, output.Normal.Y) -
                                                     (float) (Math.PI/2);
                            }
                        }
                    }
                }
            }
            // This loop runs backwards for the same reason. Each recycled drop moves nextAddTime
            // one gap earlier, so a replacement becomes due sooner.
            for (int i = activeDrops.Count - 1; i >= 0; i--)
            {
                if (activeDrops[i].ShouldRecycleDrop())
                {
                    deadDrops.Push(activeDrops[i]);
                    activeDrops.RemoveAt(i);
                    nextAddTime -= timeBetweenDrops;
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
            // Rotation and colour are computed once and shared by every drop. Drops face the fall
            // direction turned a quarter circle, and blue sprites are used when the gravity plane
            // controller contains the player.
            Vector2 velocityDirection = level.physicsSimulator.Gravity[(int) gravityPlane];
            float rotation = RotationHelper.Vector2ToAngle(velocityDirection.X, velocityDirection.Y) +
                             (float) (Math.PI/2);
            bool useBlue = GravityPlaneController.ContainsPlayer;
            for (int i = 0; i < activeDrops.Count; i++)
            {
                activeDrops[i].Draw(ref rotation, ref useBlue);
            }
        }
    }
}
