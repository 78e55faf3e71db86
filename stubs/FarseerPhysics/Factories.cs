// Replaces part of the physics engine for this game (written from the game's calls): the factories
// for bodies, fixtures, fixed joints and bodies placed along a path.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    internal static class BodyFactory
    {
        public static Body CreateBody(World world, Vector2 position, GravityPlane gravityPlane)
        {
            Body body = new Body(world, null, gravityPlane);
            body.Position = position;
            return body;
        }

        public static Body CreateBody(World world, GravityPlane gravityPlane)
        {
            return new Body(world, null, gravityPlane);
        }
    }

    internal static class FixtureFactory
    {
        /// <summary>
        /// A width x height box centred at offset on the body. The caller adds it to the body's
        /// FixtureList; the world takes it up at the next Step.
        /// </summary>
        public static Fixture CreateRectangle(float width, float height, float density, Vector2 offset, Body body, GravityPlane gravityPlane)
        {
            Vertices vertices = PolygonTools.CreateRectangle(width / 2f, height / 2f);
            vertices.Translate(ref offset);
            body.gravityPlane = gravityPlane;
            return new Fixture(body, new PolygonShape(vertices, density));
        }
    }

    internal static class JointFactory
    {
        /// <summary>
        /// Pins bodyLocalAnchor of the body to worldAnchor and adds the joint to the world. The body is
        /// first moved so the two points meet.
        /// </summary>
        public static RevoluteJoint CreateFixedRevoluteJoint(World world, Body body, Vector2 bodyLocalAnchor, Vector2 worldAnchor)
        {
            body.Position += worldAnchor - body.Xf.Apply(bodyLocalAnchor);
            RevoluteJoint joint = new RevoluteJoint(body, null, bodyLocalAnchor, worldAnchor);
            world.AddJoint(joint);
            return joint;
        }
    }

    internal static class PathManager
    {
        /// <summary>
        /// Places count bodies, each with a fixture of the shape, at equal arc lengths along the path
        /// from its first point to its last. Each body's local +y points back along the path.
        /// </summary>
        public static List<Body> EvenlyDistributeShapesAlongPath(World world, Path path, Shape shape, BodyType type, int count, GravityPlane gravityPlane)
        {
            List<Body> bodies = new List<Body>();
            float length = path.GetLength();
            for (int i = 0; i < count; i++)
            {
                Vector2 direction;
                Vector2 point = path.GetPoint(count > 1 ? length * i / (count - 1) : 0f, out direction);
                Body body = new Body(world, null, gravityPlane);
                body.CreateFixture(shape);
                body.BodyType = type;
                body.Rotation = (float)Math.Atan2(direction.X, -direction.Y);
                body.Position = point;
                bodies.Add(body);
            }
            return bodies;
        }
    }
}
