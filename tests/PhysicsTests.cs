/*
 * Two groups of tests. PhysicsTests builds small Farseer worlds directly and checks contacts,
 * point tests and broad-phase ray casts, negative collision groups, and ear-clip splitting of a
 * concave outline. LevelPhysicsTests creates the game's own Block, Platform, DeathBall and Chain
 * objects inside a World1Level2 far from its geometry, and advances them with Level.Update. It
 * then checks resting contact, ignored and restored collisions, rotated and inverted gravity, and
 * a hanging chain. Positive y points down throughout: gravity is +y, and bodies above the ground
 * have negative y.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels;
using TheBridge.Rendering;
using Xunit;

namespace TheBridge.Tests
{
    public class PhysicsTests
    {
        private static World NewWorld()
        {
            // Gravity is kept per plane; only the Normal plane gets a pull, 500 units toward +y,
            // and the other six stay zero.
            Vector2[] gravity = new Vector2[7];
            gravity[(int)GravityPlane.Normal] = new Vector2(0, 500);
            return new World(gravity);
        }

        /// <summary>
        /// A static floor whose top is at y = 0, from x = -1000 to 1000.
        /// </summary>
        private static Body Ground(World world)
        {
            // Centred at y = 50 with half-extents 1000 by 50, the rectangle spans y 0 to 100,
            // giving the top at y = 0 in the summary.
            Body ground = BodyFactory.CreateBody(world, new Vector2(0, 50), GravityPlane.Normal);
            ground.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(1000, 50), 1));
            ground.IsStatic = true;
            return ground;
        }

        private static Body Box(World world, Vector2 position)
        {
            Body box = BodyFactory.CreateBody(world, position, GravityPlane.Normal);
            // Half-extents of 20 make each box 40 by 40 around its position.
            box.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(20, 20), 1));
            box.BodyType = BodyType.Dynamic;
            return box;
        }

        private static void Run(World world, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                // Every step is a fixed 1/60 s.
                world.Step(1f / 60f);
            }
        }

        [Fact]
        public void OverlappingFixturesMakeContactsAndDistantOnesDoNot()
        {
            World world = NewWorld();
            Body ground = Ground(world);
            // At y = -19.8 the box's bottom sits 0.2 above the ground's top, and one step must
            // already give a touching contact.
            Body resting = Box(world, new Vector2(0, -19.8f));
            // This box overlaps nothing, so it must end with no contacts at all.
            Body distant = Box(world, new Vector2(5000, -3000));

            world.Step(1f / 60f);

            // Each body's contacts form a linked list of edges; the resting box has exactly one,
            // with the ground, so Next is null.
            ContactEdge edge = resting.ContactList;
            Assert.NotNull(edge);
            Assert.Same(ground, edge.Other);
            Assert.True(edge.Contact.IsTouching());
            Assert.Null(edge.Next);
            Assert.Null(distant.ContactList);
            FixedArray2<Vector2> points;
            // Both manifold points must lie on the ground's top, y = 0, to the nearest whole unit.
            edge.Contact.GetWorldManifold(out _, out points);
            Assert.Equal(0f, points[0].Y, 0);
            Assert.Equal(0f, points[1].Y, 0);
        }

        [Fact]
        public void QueriesAndRayCastsReachTheFixturesTheyCross()
        {
            World world = NewWorld();
            // With 40-wide boxes, the left one spans x -20 to 20 and the right one 80 to 120, both
            // between y -520 and -480.
            Body left = Box(world, new Vector2(0, -500));
            Body right = Box(world, new Vector2(100, -500));
            left.IsStatic = true;
            right.IsStatic = true;

            // (105, -510) lies inside the right box; (50, -500) lies in the gap between the two
            // boxes.
            Vector2 inside = new Vector2(105, -510);
            Vector2 between = new Vector2(50, -500);
            Assert.Same(right.FixtureList[0], world.TestPoint(ref inside));
            Assert.Null(world.TestPoint(ref between));

            List<Fixture> hits = new List<Fixture>();
            List<float> fractions = new List<float>();
            // The callback tests each proxy the broad phase reports against its fixture and
            // records the hits. Returning -1 leaves the ray's length unchanged, so the cast goes
            // on past the first box and reaches both.
            RayCastCallbackInternal callback = (FarseerGlobals globals, ref RayCastInput input, int proxyId, ref RaycastCallbackData data) =>
            {
                Fixture fixture = world.BroadPhase.GetUserData(proxyId).Fixture;
                RayCastOutput output;
                if (fixture.RayCast(out output, ref input, 0))
                {
                    hits.Add(fixture);
                    fractions.Add(output.Fraction);
                    // The ray travels toward +x, so it meets each box on the face whose normal
                    // points to -x.
                    Assert.Equal(-1f, output.Normal.X, 3);
                }
                return -1f;
            };
            // The ray is 400 long from x = -100, so the left face at x = -20 lies at fraction
            // 80/400 = 0.2 and the right box's face at x = 80 at 180/400 = 0.45.
            RayCastInput ray = new RayCastInput { Point1 = new Vector2(-100, -500), Point2 = new Vector2(300, -500), MaxFraction = 1 };
            RaycastCallbackData callbackData = new RaycastCallbackData();
            world.BroadPhase.RayCast(new FarseerGlobals(), callback, ref ray, ref callbackData);

            Assert.Equal(2, hits.Count);
            Assert.Contains(left.FixtureList[0], hits);
            Assert.Contains(right.FixtureList[0], hits);
            Assert.Contains(0.2f, fractions);
            Assert.Contains(0.45f, fractions);

            hits.Clear();
            // At y = -600 the ray passes above both boxes, which end at y = -520, so nothing is
            // hit.
            ray.Point1 = new Vector2(-100, -600);
            ray.Point2 = new Vector2(300, -600);
            world.BroadPhase.RayCast(new FarseerGlobals(), callback, ref ray, ref callbackData);
            Assert.Empty(hits);
        }

        [Fact]
        public void FixturesInTheSameNegativeGroupPassThroughEachOther()
        {
            World world = NewWorld();
            Body ground = Ground(world);
            Body grouped = Box(world, new Vector2(300, -100));
            // Two fixtures that share the same negative group never collide, so the box falls
            // through the ground.
            grouped.FixtureList[0].CollisionFilter.CollisionGroup = -2;
            ground.FixtureList[0].CollisionFilter.CollisionGroup = -2;

            Run(world, 60);
            // After 60 steps the box's centre has passed the ground's centre line at y = 50.
            Assert.True(grouped.Position.Y > 50f);
        }

        [Fact]
        public void ConcaveOutlinesSplitIntoConvexPiecesOfTheSameArea()
        {
            // An L shape, turning the other way round than the engine's polygons.
            Vertices outline = new Vertices(new[]
            {
                new Vector2(0, 0), new Vector2(0, 100), new Vector2(100, 100),
                new Vector2(100, 80), new Vector2(20, 80), new Vector2(20, 0),
            });
            // The copy shows that ConvexPartition leaves its input outline unchanged.
            Vertices copy = new Vertices(outline);

            List<Vertices> pieces = EarclipDecomposer.ConvexPartition(outline);

            Assert.Equal(copy, outline);
            Assert.Equal(2, pieces.Count);
            float area = 0;
            foreach (Vertices piece in pieces)
            {
                area += piece.GetArea();
                // A convex piece keeps every vertex in its shape's hull.
                Assert.Equal(piece.Count, new PolygonShape(piece, 1).Vertices.Length);
            }
            // The L is a 20 by 100 bar plus an 80 by 20 bar, 2000 + 1600 = 3600, and the pieces
            // must add up to the same area to two decimals.
            Assert.Equal(outline.GetArea(), area, 2);
        }
    }

    /// <summary>
    /// The game's own bodies, built as the levels build them, in the world of the first level of
    /// world 1 far from its geometry, stepped frame by frame by the level.
    /// </summary>
    [Collection("GameWorld")]
    public class LevelPhysicsTests
    {
        /// <summary>
        /// Far enough from the level's own geometry that only the bodies a test creates meet each
        /// other.
        /// </summary>
        static readonly Vector2 Far = new Vector2(-20000f, -20000f);

        static Level Start()
        {
            // Reading TestGame.Game ensures the shared game exists; Hold with no keys then
            // releases all input, so nothing turns gravity during the test.
            _ = TestGame.Game;
            TestGame.Hold();
            Level level = new World1Level2();
            Run(level, 1);
            return level;
        }

        static void Run(Level level, int frames)
        {
            for (int i = 0; i < frames; i++)
                level.Update();
        }

        static Block NewBlock(Level level, Vector2 position)
        {
            return new Block(level, 0.121f, position, 0f, ImageType.W1L2BlockCollide, ImageType.W1L2BlockOverlay, GravityPlane.Normal,
                new MovementSoundData(SoundType.WallMoving, SoundType.WallStop, 500f, 80f, 500f), 0f, 0f, 0f, 1f, Vector2.Zero, 108f, new Color(170, 170, 170), 0.1205f);
        }

        /// <summary>
        /// The union of the AABBs of all the body's fixtures, seeded with the first fixture's box,
        /// so the body needs at least one fixture.
        /// </summary>
        static AABB Bounds(PhysicalBody physical)
        {
            AABB bounds, piece;
            physical.body.FixtureList[0].GetAABB(out bounds, 0);
            foreach (Fixture fixture in physical.body.FixtureList)
            {
                fixture.GetAABB(out piece, 0);
                bounds = AABB.Combine(ref bounds, ref piece);
            }
            return bounds;
        }

        [Fact]
        public void ABlockRestsOnAPlatformAndFallsTheTurnedOrInvertedWayAndAnIgnoringOnePassesThrough()
        {
            Level level = Start();
            Platform platform = new Platform(level, 0.12f, Far, 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCollide), ImageType.Blank, Vector2.Zero, 0.625f);
            Block block = NewBlock(level, Far + new Vector2(-100f, -250f));
            Block ghost = NewBlock(level, Far + new Vector2(100f, -250f));
            ghost.IgnoreCollisionWith(platform.body);

            Run(level, 180);
            // UpperBound.Y is the block's lowest edge and LowerBound.Y the platform's top, so a
            // difference near zero means the block rests on the platform.
            Assert.InRange(Bounds(block).UpperBound.Y - Bounds(platform).LowerBound.Y, -1f, 1.5f);
            Assert.InRange(block.body.LinearVelocity.Length(), 0f, 1f);
            // The ignoring block's centre must end more than 200 below the platform's bottom,
            // having fallen through it.
            Assert.True(ghost.body.Position.Y > Bounds(platform).UpperBound.Y + 200f);

            // Restored, the pair collides again.
            ghost.ResetCollisionWith(platform.body);
            // The block goes back above the platform at rest, so the second run shows it landing
            // once collisions are restored.
            ghost.body.Position = Far + new Vector2(100f, -250f);
            ghost.body.LinearVelocity = Vector2.Zero;
            Run(level, 180);
            Assert.InRange(Bounds(ghost).UpperBound.Y - Bounds(platform).LowerBound.Y, -1f, 1.5f);

            // Free of the platform, a quarter turn later it falls sideways; inverted, back again.
            level.physicsSimulator.RotateGravity(-MathHelper.PiOver2, GravityPlane.Normal);
            Vector2 down = Vector2.Normalize(level.physicsSimulator.Gravity[(int)GravityPlane.Normal]);
            Run(level, 30);
            // Velocity along the new pull reaches about 250 in 30 frames, while vertical velocity
            // stays near zero.
            Assert.InRange(Vector2.Dot(block.body.LinearVelocity, down), 240f, 260f);
            Assert.InRange(block.body.LinearVelocity.Y, -1f, 1f);

            // Inverted reverses the pull on this body alone: 60 frames take off twice the 250
            // gained in 30, leaving about -250 along down.
            block.body.Inverted = true;
            Run(level, 60);
            Assert.InRange(Vector2.Dot(block.body.LinearVelocity, down), -260f, -240f);
        }

        [Fact]
        public void AChainHangsItsBallUnderTheAnchor()
        {
            Level level = Start();
            DeathBall ball = new DeathBall(level, 0.276f, Far + new Vector2(200f, 0f), 0f, GravityPlane.Normal);
            Vector2 anchor = Far + new Vector2(0f, -300f);
            // The ball starts 200 to the side of the anchor and 300 below it, so it has to swing
            // and then settle.
            Chain chain = new Chain(level, ball, anchor);

            Run(level, 600);
            // The first link's point 12.5 along its local y axis must stay pinned to the anchor.
            Assert.InRange(Vector2.Distance(chain.links[0].Body.Xf.Apply(new Vector2(0f, 12.5f)), anchor), 0f, 1f);
            Assert.InRange(ball.body.Position.X - anchor.X, -5f, 5f);
            // The assert takes each link as 25 long, so after 600 frames the ball hangs about
            // links.Length × 25 under the anchor, within 5 of its x.
            Assert.InRange(ball.body.Position.Y - anchor.Y, chain.links.Length * 25f - 2f, chain.links.Length * 25f + 1f);
        }
    }
}
