// Replaces part of the physics engine for this game (written from the game's calls): the bounding
// boxes, ray-cast records and the dynamic AABB tree that BroadPhase.cs drives.
using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    internal struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        public Vector2 Center
        {
            get { return (LowerBound + UpperBound) / 2f; }
        }

        /// <summary>
        /// Half the size.
        /// </summary>
        public Vector2 Extents
        {
            get { return (UpperBound - LowerBound) / 2f; }
        }

        public float Perimeter
        {
            get { return 2f * (UpperBound.X - LowerBound.X + UpperBound.Y - LowerBound.Y); }
        }

        public bool Contains(ref Vector2 point)
        {
            return point.X >= LowerBound.X && point.X <= UpperBound.X &&
                   point.Y >= LowerBound.Y && point.Y <= UpperBound.Y;
        }

        public bool Contains(ref AABB aabb)
        {
            return LowerBound.X <= aabb.LowerBound.X && LowerBound.Y <= aabb.LowerBound.Y &&
                   aabb.UpperBound.X <= UpperBound.X && aabb.UpperBound.Y <= UpperBound.Y;
        }

        public static AABB Combine(ref AABB a, ref AABB b)
        {
            return new AABB(Vector2.Min(a.LowerBound, b.LowerBound), Vector2.Max(a.UpperBound, b.UpperBound));
        }

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return b.LowerBound.X <= a.UpperBound.X && b.LowerBound.Y <= a.UpperBound.Y &&
                   a.LowerBound.X <= b.UpperBound.X && a.LowerBound.Y <= b.UpperBound.Y;
        }

        /// <summary>
        /// Whether the segment p1 + t (p2 - p1), t in [0, maxFraction], meets the box.
        /// </summary>
        public bool TestSegment(Vector2 p1, Vector2 p2, float maxFraction)
        {
            float tMin = 0f;
            float tMax = maxFraction;
            Vector2 d = p2 - p1;
            for (int axis = 0; axis < 2; axis++)
            {
                float p = axis == 0 ? p1.X : p1.Y;
                float dir = axis == 0 ? d.X : d.Y;
                float lo = axis == 0 ? LowerBound.X : LowerBound.Y;
                float hi = axis == 0 ? UpperBound.X : UpperBound.Y;
                if (Math.Abs(dir) < 1e-12f)
                {
                    if (p < lo || p > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - p) / dir;
                float t2 = (hi - p) / dir;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A ray from Point1 towards Point2, cut at MaxFraction of the way.
    /// </summary>
    internal struct RayCastInput
    {
        public Vector2 Point1;
        public Vector2 Point2;
        public float MaxFraction;
    }

    internal struct RayCastOutput
    {
        public float Fraction;
        public Vector2 Normal;
    }

    /// <summary>
    /// What the broad phase keeps for a fixture.
    /// </summary>
    internal struct FixtureProxy
    {
        public Fixture Fixture;
        public int ChildIndex;
        public AABB AABB;
        public int ProxyId;
    }

    internal delegate void BroadphaseDelegate(ref FixtureProxy proxyA, ref FixtureProxy proxyB);

    /// <summary>
    /// Called for each proxy the ray reaches: 0 stops the ray cast, a positive value cuts the ray to
    /// that fraction and a negative value goes on unchanged.
    /// </summary>
    internal delegate float RayCastCallbackInternal(FarseerGlobals globals, ref RayCastInput input, int proxyId, ref RaycastCallbackData data);

    /// <summary>
    /// Edge scratch record kept by FarseerGlobals; this engine's narrow phase does not need it.
    /// </summary>
    internal class FatEdge
    {
        public Vector2 V1, V2;
    }

    /// <summary>
    /// Polygon scratch record kept by FarseerGlobals; this engine's narrow phase does not need it.
    /// </summary>
    internal class EPProxy
    {
        public Vector2[] Vertices = new Vector2[8];
        public int Count;
    }

    /// <summary>
    /// A bounding-volume tree of fat AABBs. Leaves are proxies; every inner node has two children and
    /// bounds them both. Traversals use the FarseerGlobals stack of the caller's world.
    /// </summary>
    internal class DynamicTree<T>
    {
        /// <summary>
        /// Fat AABBs reach this far (pixels) beyond the shape's own AABB.
        /// </summary>
        public const float Margin = 8f;

        /// <summary>
        /// A moved proxy's fat AABB is stretched this many times the displacement ahead.
        /// </summary>
        public const float DisplacementMultiplier = 2f;

        private struct Node
        {
            public AABB Aabb;
            public T UserData;
            public int Parent;
            public int Child1;
            public int Child2;
            public int Height;

            public bool IsLeaf
            {
                get { return Child1 == -1; }
            }
        }

        private Node[] _nodes = new Node[16];
        private int _nodeCount;
        private int _freeList = -1;
        private int _root = -1;

        public int CreateProxy(ref AABB aabb, T userData)
        {
            int id = AllocateNode();
            Vector2 r = new Vector2(Margin);
            _nodes[id].Aabb = new AABB(aabb.LowerBound - r, aabb.UpperBound + r);
            _nodes[id].UserData = userData;
            InsertLeaf(id);
            return id;
        }

        public void DestroyProxy(int proxyId)
        {
            RemoveLeaf(proxyId);
            FreeNode(proxyId);
        }

        /// <summary>
        /// Returns true when the proxy left its fat AABB and was inserted again.
        /// </summary>
        public bool MoveProxy(int proxyId, ref AABB aabb, Vector2 displacement)
        {
            if (_nodes[proxyId].Aabb.Contains(ref aabb))
            {
                return false;
            }
            RemoveLeaf(proxyId);
            Vector2 r = new Vector2(Margin);
            AABB fat = new AABB(aabb.LowerBound - r, aabb.UpperBound + r);
            Vector2 d = displacement * DisplacementMultiplier;
            fat.LowerBound += Vector2.Min(d, Vector2.Zero);
            fat.UpperBound += Vector2.Max(d, Vector2.Zero);
            _nodes[proxyId].Aabb = fat;
            InsertLeaf(proxyId);
            return true;
        }

        public T GetUserData(int proxyId)
        {
            return _nodes[proxyId].UserData;
        }

        public void GetFatAABB(int proxyId, out AABB fatAABB)
        {
            fatAABB = _nodes[proxyId].Aabb;
        }

        /// <summary>
        /// Calls back with every proxy whose fat AABB overlaps aabb, until the callback answers false.
        /// </summary>
        public void Query(FarseerGlobals globals, Func<int, bool> callback, ref AABB aabb)
        {
            var stack = globals._stack;
            stack.Clear();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                int id = stack.Pop();
                if (id == -1 || !AABB.TestOverlap(ref _nodes[id].Aabb, ref aabb))
                {
                    continue;
                }
                if (_nodes[id].IsLeaf)
                {
                    if (!callback(id))
                    {
                        stack.Clear();
                        return;
                    }
                }
                else
                {
                    stack.Push(_nodes[id].Child1);
                    stack.Push(_nodes[id].Child2);
                }
            }
        }

        public void RayCast(FarseerGlobals globals, RayCastCallbackInternal callback, ref RayCastInput input, ref RaycastCallbackData data)
        {
            float maxFraction = input.MaxFraction;
            var stack = globals._stack;
            stack.Clear();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                int id = stack.Pop();
                if (id == -1 || !_nodes[id].Aabb.TestSegment(input.Point1, input.Point2, maxFraction))
                {
                    continue;
                }
                if (_nodes[id].IsLeaf)
                {
                    RayCastInput subInput = input;
                    subInput.MaxFraction = maxFraction;
                    float value = callback(globals, ref subInput, id, ref data);
                    if (value == 0f)
                    {
                        stack.Clear();
                        return;
                    }
                    if (value > 0f)
                    {
                        maxFraction = value;
                    }
                }
                else
                {
                    stack.Push(_nodes[id].Child1);
                    stack.Push(_nodes[id].Child2);
                }
            }
        }

        /// <summary>
        /// Insertion already keeps the tree in a reasonable shape; nothing more is done here.
        /// </summary>
        public void Rebalance(int iterations)
        {
        }

        private int AllocateNode()
        {
            if (_freeList == -1)
            {
                if (_nodeCount == _nodes.Length)
                {
                    Array.Resize(ref _nodes, _nodes.Length * 2);
                }
                _freeList = _nodeCount++;
                _nodes[_freeList].Parent = -1;
            }
            int id = _freeList;
            _freeList = _nodes[id].Parent;
            _nodes[id].Parent = -1;
            _nodes[id].Child1 = -1;
            _nodes[id].Child2 = -1;
            _nodes[id].Height = 0;
            return id;
        }

        private void FreeNode(int id)
        {
            // A freed node overlaps nothing, so a stale id left in a move buffer finds no pairs.
            _nodes[id].Aabb = new AABB(new Vector2(float.MaxValue), new Vector2(-float.MaxValue));
            _nodes[id].UserData = default(T);
            _nodes[id].Child1 = -1;
            _nodes[id].Parent = _freeList;
            _freeList = id;
        }

        private void InsertLeaf(int leaf)
        {
            if (_root == -1)
            {
                _root = leaf;
                _nodes[leaf].Parent = -1;
                return;
            }

            // Walk down to the sibling whose union with the leaf grows the perimeters least.
            AABB leafAabb = _nodes[leaf].Aabb;
            int index = _root;
            while (!_nodes[index].IsLeaf)
            {
                int c1 = _nodes[index].Child1;
                int c2 = _nodes[index].Child2;
                float area = _nodes[index].Aabb.Perimeter;
                float combined = AABB.Combine(ref _nodes[index].Aabb, ref leafAabb).Perimeter;
                float cost = 2f * combined;
                float inheritance = 2f * (combined - area);
                float cost1 = ChildCost(c1, ref leafAabb) + inheritance;
                float cost2 = ChildCost(c2, ref leafAabb) + inheritance;
                if (cost < cost1 && cost < cost2)
                {
                    break;
                }
                index = cost1 < cost2 ? c1 : c2;
            }

            int sibling = index;
            int oldParent = _nodes[sibling].Parent;
            int newParent = AllocateNode();
            _nodes[newParent].Parent = oldParent;
            _nodes[newParent].Aabb = AABB.Combine(ref leafAabb, ref _nodes[sibling].Aabb);
            _nodes[newParent].Child1 = sibling;
            _nodes[newParent].Child2 = leaf;
            _nodes[sibling].Parent = newParent;
            _nodes[leaf].Parent = newParent;
            if (oldParent == -1)
            {
                _root = newParent;
            }
            else if (_nodes[oldParent].Child1 == sibling)
            {
                _nodes[oldParent].Child1 = newParent;
            }
            else
            {
                _nodes[oldParent].Child2 = newParent;
            }
            Refit(_nodes[leaf].Parent);
        }

        private float ChildCost(int child, ref AABB leafAabb)
        {
            float combined = AABB.Combine(ref leafAabb, ref _nodes[child].Aabb).Perimeter;
            return _nodes[child].IsLeaf ? combined : combined - _nodes[child].Aabb.Perimeter;
        }

        private void RemoveLeaf(int leaf)
        {
            if (leaf == _root)
            {
                _root = -1;
                return;
            }
            int parent = _nodes[leaf].Parent;
            int grandParent = _nodes[parent].Parent;
            int sibling = _nodes[parent].Child1 == leaf ? _nodes[parent].Child2 : _nodes[parent].Child1;
            if (grandParent == -1)
            {
                _root = sibling;
                _nodes[sibling].Parent = -1;
            }
            else
            {
                if (_nodes[grandParent].Child1 == parent)
                {
                    _nodes[grandParent].Child1 = sibling;
                }
                else
                {
                    _nodes[grandParent].Child2 = sibling;
                }
                _nodes[sibling].Parent = grandParent;
                Refit(grandParent);
            }
            FreeNode(parent);
            _nodes[leaf].Parent = -1;
        }

        /// <summary>
        /// Recomputes the boxes and heights from index up to the root, turning a node whose children
        /// differ in height by more than one so the tree stays balanced.
        /// </summary>
        private void Refit(int index)
        {
            while (index != -1)
            {
                index = Balance(index);
                Fit(index);
                index = _nodes[index].Parent;
            }
        }

        private void Fit(int index)
        {
            int c1 = _nodes[index].Child1, c2 = _nodes[index].Child2;
            _nodes[index].Aabb = AABB.Combine(ref _nodes[c1].Aabb, ref _nodes[c2].Aabb);
            _nodes[index].Height = 1 + Math.Max(_nodes[c1].Height, _nodes[c2].Height);
        }

        private int Balance(int a)
        {
            if (_nodes[a].IsLeaf || _nodes[a].Height < 2)
            {
                return a;
            }
            int b = _nodes[a].Child1, c = _nodes[a].Child2;
            int balance = _nodes[c].Height - _nodes[b].Height;
            if (balance > 1)
            {
                return Promote(a, c, true);
            }
            if (balance < -1)
            {
                return Promote(a, b, false);
            }
            return a;
        }

        /// <summary>
        /// Lifts child x into a's place; a keeps x's shorter child and x keeps its taller one.
        /// </summary>
        private int Promote(int a, int x, bool xIsChild2)
        {
            int f = _nodes[x].Child1, g = _nodes[x].Child2;
            int parent = _nodes[a].Parent;
            _nodes[x].Child1 = a;
            _nodes[x].Parent = parent;
            _nodes[a].Parent = x;
            if (parent == -1)
            {
                _root = x;
            }
            else if (_nodes[parent].Child1 == a)
            {
                _nodes[parent].Child1 = x;
            }
            else
            {
                _nodes[parent].Child2 = x;
            }
            int taller = _nodes[f].Height > _nodes[g].Height ? f : g;
            int shorter = taller == f ? g : f;
            _nodes[x].Child2 = taller;
            if (xIsChild2)
            {
                _nodes[a].Child2 = shorter;
            }
            else
            {
                _nodes[a].Child1 = shorter;
            }
            _nodes[shorter].Parent = a;
            Fit(a);
            Fit(x);
            return x;
        }
    }
}
