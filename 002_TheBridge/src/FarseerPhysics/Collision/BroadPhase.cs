using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// Pair structure used in the Pair manager
    /// </summary>
    struct Pair : IComparable<Pair>
    {
        /// <summary>
        /// Kept with ProxyIdA &lt;= ProxyIdB by QueryCallback, so a pair found from either proxy is
        /// identical.
        /// </summary>
        public int ProxyIdA;
        public int ProxyIdB;

        #region IComparable<Pair> Members

        /// <summary>
        /// Orders by ProxyIdA, then ProxyIdB, so sorting places equal pairs next to each other.
        /// </summary>
        public int CompareTo(Pair other)
        {
            if (ProxyIdA < other.ProxyIdA)
                return -1;

            if (ProxyIdA == other.ProxyIdA)
            {
                if (ProxyIdB < other.ProxyIdB)
                    return -1;

                if (ProxyIdB == other.ProxyIdB)
                    return 0;
            }

            return 1;
        }

        #endregion
    }

    /// <summary>
    /// The broad-phase is used for computing pairs and performing volume queries and ray casts.
    /// This broad-phase does not persist pairs. Instead, this reports potentially new pairs.
    /// It is up to the client to consume the new pairs and to track subsequent overlap.
    /// </summary>
    internal class BroadPhase
    {
        /// <summary>
        /// Marks a move-buffer entry whose proxy was destroyed.
        /// </summary>
        internal const int NullProxy = -1;

        private readonly Func<int, bool> _queryCallback;
        private readonly DynamicTree<FixtureProxy> _tree = new DynamicTree<FixtureProxy>();

        /// <summary>
        /// Proxies created or moved enough since the last UpdatePairs. Entries at or past
        /// _moveCount are stale.
        /// </summary>
        private int[] _moveBuffer;
        private int _moveCapacity;
        private int _moveCount;
        private Pair[] _pairBuffer;

        private int _pairCapacity;
        private int _pairCount;
        private int _proxyCount;
        /// <summary>
        /// Proxy whose fat AABB is being queried. QueryCallback reads it, so only one pair query
        /// can run at a time.
        /// </summary>
        private int _queryProxyId;

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadPhase"/> class.
        /// </summary>
        public BroadPhase()
        {
            // The delegate is created once rather than on every query.
            _queryCallback = QueryCallback;
            _pairCapacity = 16;
            _pairBuffer = new Pair[_pairCapacity];

            _moveCapacity = 16;
            _moveBuffer = new int[_moveCapacity];
        }

        /// <summary>
        /// Create a proxy with an initial AABB. Pairs are not reported until
        /// UpdatePairs is called.
        /// </summary>
        /// <param name="aabb">The aabb.</param>
        /// <param name="userData">The user data.</param>
        /// <returns></returns>
        public int CreateProxy(ref AABB aabb, ref FixtureProxy userData)
        {
            int proxyId = _tree.CreateProxy(ref aabb, userData);
            ++_proxyCount;
            // A new proxy is buffered like a moved one, so the next UpdatePairs finds its pairs.
            BufferMove(proxyId);
            return proxyId;
        }

        /// <summary>
        /// Destroy a proxy. It is up to the client to remove any pairs.
        /// </summary>
        /// <param name="proxyId">The proxy id.</param>
        public void DestroyProxy(int proxyId)
        {
            // Cleared from the move buffer before the id is freed, so UpdatePairs never queries a
            // destroyed proxy.
            UnBufferMove(proxyId);
            --_proxyCount;
            _tree.DestroyProxy(proxyId);
        }

        /// <summary>
        /// Call MoveProxy as many times as you like, then when you are done
        /// call UpdatePairs to finalized the proxy pairs (for your time step).
        /// </summary>
        /// <param name="proxyId">The proxy id.</param>
        /// <param name="aabb">The aabb.</param>
        /// <param name="displacement">The displacement.</param>
        public void MoveProxy(int proxyId, ref AABB aabb, Vector2 displacement)
        {
            // Buffered only when the tree reports true. A false result produces no new pair
            // search.
            bool buffer = _tree.MoveProxy(proxyId, ref aabb, displacement);
            if (buffer)
            {
                BufferMove(proxyId);
            }
        }

        /// <summary>
        /// Get the user data of a proxy.
        /// </summary>
        /// <param name="proxyId">The proxy id.</param>
        /// <returns></returns>
        public FixtureProxy GetUserData(int proxyId)
        {
            return _tree.GetUserData(proxyId);
        }

        /// <summary>
        /// Test overlap of fat AABBs.
        /// </summary>
        /// <param name="proxyIdA">The proxy id A.</param>
        /// <param name="proxyIdB">The proxy id B.</param>
        /// <returns></returns>
        public bool TestOverlap(int proxyIdA, int proxyIdB)
        {
            AABB aabbA;
            _tree.GetFatAABB(proxyIdA, out aabbA);
            AABB aabbB;
            _tree.GetFatAABB(proxyIdB, out aabbB);
            return AABB.TestOverlap(ref aabbA, ref aabbB);
        }

        /// <summary>
        /// Update the pairs. This results in pair callbacks. This can only add pairs.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void UpdatePairs(FarseerGlobals globals, BroadphaseDelegate callback)
        {
            // Reset pair buffer
            _pairCount = 0;

            // Perform tree queries for all moving proxies.
            for (int i = 0; i < _moveCount; ++i)
            {
                // Entries cleared by DestroyProxy are skipped.
                _queryProxyId = _moveBuffer[i];
                if (_queryProxyId == NullProxy)
                {
                    continue;
                }

                // We have to query the tree with the fat AABB so that
                // we don't fail to create a pair that may touch later.
                AABB fatAABB;
                _tree.GetFatAABB(_queryProxyId, out fatAABB);

                // Query tree, create pairs and add them pair buffer.
                _tree.Query(globals, _queryCallback, ref fatAABB);
            }

            // Reset move buffer
            _moveCount = 0;

            // Sort the pair buffer to expose duplicates.
            Array.Sort(_pairBuffer, 0, _pairCount);

            // Send the pairs back to the client.
            int i1 = 0;
            // A pair of two moved proxies is found by both queries. After sorting, only the first
            // copy of each pair reaches the callback.
            while (i1 < _pairCount)
            {
                Pair primaryPair = _pairBuffer[i1];
                FixtureProxy userDataA = _tree.GetUserData(primaryPair.ProxyIdA);
                FixtureProxy userDataB = _tree.GetUserData(primaryPair.ProxyIdB);

                callback(ref userDataA, ref userDataB);
                ++i1;

                // Skip any duplicate pairs.
                while (i1 < _pairCount)
                {
                    Pair pair = _pairBuffer[i1];
                    if (pair.ProxyIdA != primaryPair.ProxyIdA || pair.ProxyIdB != primaryPair.ProxyIdB)
                    {
                        break;
                    }
                    ++i1;
                }
            }

            // Try to keep the tree balanced.
            _tree.Rebalance(4);
        }

        /// <summary>
        /// Query an AABB for overlapping proxies. The callback class
        /// is called for each proxy that overlaps the supplied AABB.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="aabb">The aabb.</param>
        public void Query(FarseerGlobals globals, Func<int, bool> callback, ref AABB aabb)
        {
            _tree.Query(globals, callback, ref aabb);
        }

        /// <summary>
        /// Ray-cast against the proxies in the tree. This relies on the callback
        /// to perform a exact ray-cast in the case were the proxy contains a shape.
        /// The callback also performs the any collision filtering. This has performance
        /// roughly equal to k * log(n), where k is the number of collisions and n is the
        /// number of proxies in the tree.
        /// </summary>
        /// <param name="callback">A callback class that is called for each proxy that is hit by the ray.</param>
        /// <param name="input">The ray-cast input data. The ray extends from p1 to p1 + maxFraction * (p2 - p1).</param>
        /// <param name="callbackData">The data item you wish to pass back to the callback.</param>
        internal void RayCast(FarseerGlobals globals, RayCastCallbackInternal callback, ref RayCastInput input, ref RaycastCallbackData callbackData)
        {
            _tree.RayCast(globals, callback, ref input, ref callbackData);
        }

        #region Internals

        /// <summary>
        /// Doubles capacity when full, for example 16 to 32, keeping existing entries. A proxy
        /// moved more than once can appear more than once; the duplicate pairs it yields are
        /// dropped in UpdatePairs.
        /// </summary>
        private void BufferMove(int proxyId)
        {
            if (_moveCount == _moveCapacity)
            {
                int[] oldBuffer = _moveBuffer;
                _moveCapacity *= 2;
                _moveBuffer = new int[_moveCapacity];
                Array.Copy(oldBuffer, _moveBuffer, _moveCount);
            }

            _moveBuffer[_moveCount] = proxyId;
            ++_moveCount;
        }

        private void UnBufferMove(int proxyId)
        {
            for (int i = 0; i < _moveCount; ++i)
            {
                if (_moveBuffer[i] == proxyId)
                {
                    // Marked rather than removed, so other entries keep their places and the
                    // buffer is not compacted.
                    _moveBuffer[i] = NullProxy;
                }
            }
        }

        // This is called from DynamicTree::Query when we are gathering pairs.
        private bool QueryCallback(int proxyId)
        {
            // A proxy cannot form a pair with itself.
            if (proxyId == _queryProxyId)
            {
                return true;
            }

            // Doubles capacity like BufferMove, keeping pairs found so far in this update.
            if (_pairCount == _pairCapacity)
            {
                Pair[] oldBuffer = _pairBuffer;
                _pairCapacity *= 2;
                _pairBuffer = new Pair[_pairCapacity];
                Array.Copy(oldBuffer, _pairBuffer, _pairCount);
            }

            // Smaller id first, so duplicates compare equal whichever proxy was queried.
            _pairBuffer[_pairCount].ProxyIdA = Math.Min(proxyId, _queryProxyId);
            _pairBuffer[_pairCount].ProxyIdB = Math.Max(proxyId, _queryProxyId);
            ++_pairCount;

            // Returning true keeps the tree query going over all overlaps.
            return true;
        }

        #endregion
    }
}
