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
using Xunit;

namespace TheBridge.Tests
{
    public class PhysicsTests
    {
        private static World NewWorld()
        {
            Vector2[] gravity = new Vector2[7];
            gravity[(int)GravityPlane.Normal] = new Vector2(0, 500);
            return new World(gravity);
        }

        /// <summary>
        /// A static floor whose top is at y = 0, from x = -1000 to 1000.
        /// </summary>
        private static Body Ground(World world)
        {
            Body ground = BodyFactory.CreateBody(world, new Vector2(0, 50), GravityPlane.Normal);
            ground.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(1000, 50), 1));
            ground.IsStatic = true;
            return ground;
        }

        private static Body Box(World world, Vector2 position)
        {
            Body box = BodyFactory.CreateBody(world, position, GravityPlane.Normal);
            box.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(20, 20), 1));
            box.BodyType = BodyType.Dynamic;
            return box;
        }

        private static void Run(World world, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                world.Step(1f / 60f);
            }
        }

        [Fact]
        public void OverlappingFixturesMakeContactsAndDistantOnesDoNot()
        {
            World world = NewWorld();
            Body ground = Ground(world);
            Body resting = Box(world, new Vector2(0, -19.8f));
            Body distant = Box(world, new Vector2(5000, -3000));

            world.Step(1f / 60f);

            ContactEdge edge = resting.ContactList;
            Assert.NotNull(edge);
            Assert.Same(ground, edge.Other);
            Assert.True(edge.Contact.IsTouching());
            Assert.Null(edge.Next);
            Assert.Null(distant.ContactList);
            Vector2 normal;
            FixedArray2<Vector2> points;
            edge.Contact.GetWorldManifold(out normal, out points);
            Assert.Equal(0f, points[0].Y, 0);
            Assert.Equal(0f, points[1].Y, 0);
        }

        [Fact]
        public void QueriesAndRayCastsReachTheFixturesTheyCross()
        {
            World world = NewWorld();
            Body left = Box(world, new Vector2(0, -500));
            Body right = Box(world, new Vector2(100, -500));
            left.IsStatic = true;
            right.IsStatic = true;

            Vector2 inside = new Vector2(105, -510);
            Vector2 between = new Vector2(50, -500);
            Assert.Same(right.FixtureList[0], world.TestPoint(ref inside));
            Assert.Null(world.TestPoint(ref between));

            List<Fixture> hits = new List<Fixture>();
            List<float> fractions = new List<float>();
            RayCastCallbackInternal callback = (FarseerGlobals globals, ref RayCastInput input, int proxyId, ref RaycastCallbackData data) =>
            {
                Fixture fixture = world.BroadPhase.GetUserData(proxyId).Fixture;
                RayCastOutput output;
                if (fixture.RayCast(out output, ref input, 0))
                {
                    hits.Add(fixture);
                    fractions.Add(output.Fraction);
                    Assert.Equal(-1f, output.Normal.X, 3);
                }
                return -1f;
            };
            RayCastInput ray = new RayCastInput { Point1 = new Vector2(-100, -500), Point2 = new Vector2(300, -500), MaxFraction = 1 };
            RaycastCallbackData callbackData = new RaycastCallbackData();
            world.BroadPhase.RayCast(new FarseerGlobals(), callback, ref ray, ref callbackData);

            Assert.Equal(2, hits.Count);
            Assert.Contains(left.FixtureList[0], hits);
            Assert.Contains(right.FixtureList[0], hits);
            Assert.Contains(0.2f, fractions);
            Assert.Contains(0.45f, fractions);

            hits.Clear();
            ray.Point1 = new Vector2(-100, -600);
            ray.Point2 = new Vector2(300, -600);
            world.BroadPhase.RayCast(new FarseerGlobals(), callback, ref ray, ref callbackData);
            Assert.Empty(hits);
        }

        [Fact]
        public void ABodyDroppedOnTheGroundComesToRest()
        {
            World world = NewWorld();
            Ground(world);
            Body box = Box(world, new Vector2(0, -200));

            Run(world, 240);

            Assert.InRange(box.Position.Y, -21.5f, -19f);
            Assert.InRange(box.LinearVelocity.Length(), 0f, 1f);
            Assert.InRange(Math.Abs(box.Rotation), 0f, 0.01f);
        }

        [Fact]
        public void RotatedGravityAndInversionTurnTheFall()
        {
            World world = NewWorld();
            Body box = Box(world, new Vector2(0, -500));
            Body inverted = Box(world, new Vector2(500, -500));
            inverted.Inverted = true;

            world.RotateGravity(MathHelper.PiOver2, GravityPlane.Normal);
            Run(world, 30);

            Assert.Equal(500f, world.Gravity[0].X, 2);
            Assert.True(box.LinearVelocity.X > 200f);
            Assert.InRange(box.LinearVelocity.Y, -1f, 1f);
            Assert.True(inverted.LinearVelocity.X < -200f);
        }

        [Fact]
        public void AnInvertedBodyFallsUpward()
        {
            World world = NewWorld();
            Ground(world);
            Body box = Box(world, new Vector2(0, -21));
            box.Inverted = true;

            Run(world, 60);

            Assert.True(box.Position.Y < -100f);
        }

        [Fact]
        public void FixturesThatIgnoreEachOtherPassThrough()
        {
            World world = NewWorld();
            Body ground = Ground(world);
            Body ignoring = Box(world, new Vector2(0, -100));
            Body grouped = Box(world, new Vector2(300, -100));
            Body blocked = Box(world, new Vector2(-300, -100));
            // One side alone is enough, as Chain.cs expects.
            ignoring.FixtureList[0].CollisionFilter.IgnoreCollisionWith(ground.FixtureList[0]);
            grouped.FixtureList[0].CollisionFilter.CollisionGroup = -2;
            ground.FixtureList[0].CollisionFilter.CollisionGroup = -2;

            Run(world, 60);

            Assert.True(ignoring.Position.Y > 50f);
            Assert.True(grouped.Position.Y > 50f);
            Assert.InRange(blocked.Position.Y, -21.5f, -19f);

            // Restored, the filter lets the pair collide again at the next step.
            ground.FixtureList[0].CollisionFilter.CollisionGroup = 0;
            ignoring.FixtureList[0].CollisionFilter.RestoreCollisionWith(ground.FixtureList[0]);
            Assert.False(ignoring.FixtureList[0].CollisionFilter.IsFixtureIgnored(ground.FixtureList[0]));
            ignoring.Position = new Vector2(0, -100);
            ignoring.LinearVelocity = Vector2.Zero;
            Run(world, 120);
            Assert.InRange(ignoring.Position.Y, -21.5f, -19f);
        }

        [Fact]
        public void AFixedRevoluteJointHoldsABodyAtItsAnchor()
        {
            World world = NewWorld();
            Body link = Box(world, new Vector2(0, 0));
            JointFactory.CreateFixedRevoluteJoint(world, link, new Vector2(0, -20), new Vector2(300, 300));
            link.LinearVelocity = new Vector2(400, 0);
            link.AngularDamping = 5;

            Run(world, 600);

            // It swings down and settles under the pin.
            Assert.InRange(Vector2.Distance(link.Xf.Apply(new Vector2(0, -20)), new Vector2(300, 300)), 0f, 1f);
            Assert.InRange(link.Position.X, 299f, 301f);
            Assert.InRange(link.Position.Y, 319f, 321f);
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
            Assert.Equal(outline.GetArea(), area, 2);
        }
    }
}
