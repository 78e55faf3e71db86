/*
 * Groups public, mutable fields in one class with no methods: integer counters, scratch values for
 * edge, transform, radius and point work, and objects created once with the instance, so every
 * holder of the same instance shares and overwrites them.
 */
namespace FarseerPhysics
{
    using Common;
    using Microsoft.Xna.Framework;
    using Collision;
    using Collision.Shapes;
    using Dynamics;
    using System.Collections.Generic;

    class FarseerGlobals
    {
        /// <summary>
        /// The counters start at zero and change only when outside code writes to them.
        /// </summary>
        public int GJKCalls;
        public int GJKIters;
        public int GJKMaxIters;
        public int TOICalls;
        public int TOIIters;
        public int TOIMaxIters;
        public int TOIRootIters;
        public int TOIMaxRootIters;

        public FatEdge _edgeA;
        public Transform _xf;
        public Vector2 _limit11, _limit12;
        public Vector2 _limit21, _limit22;

        public float _radius;
        public Vector2 _testPoint;

        public Fixture _returnFixture = null;

        /// <summary>
        /// Starts with room for 256 entries and grows past that when more are pushed.
        /// </summary>
        public Stack<int> _stack = new Stack<int>(256);

        public EdgeShape _edge = new EdgeShape();

        public readonly EPProxy _proxyA = new EPProxy();
        public readonly EPProxy _proxyB = new EPProxy();
        /// <summary>
        /// The array's length is fixed at two, but its elements can be overwritten.
        /// </summary>
        public readonly Vector2[] _tmpNormals = new Vector2[2];

        public readonly EdgeShape _edgeShape = new EdgeShape();
    };
}
