using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// A body entering the region starts colliding with the first list of bodies and stops
    /// colliding with the second, so which platforms are solid depends on the way it came. The
    /// player also takes the region's layer depth; other bodies only when giveLayerDepthToObjects
    /// is set. With NeverDetectObjects only the player is detected.
    /// </summary>
    class EscherianTriggerRegion : PolygonRegion
    {
        public static List<EscherianTriggerRegion> AllRegions = new List<EscherianTriggerRegion>();

        public bool NeverDetectObjects;
        public int StaticListIndex;

        private readonly List<PhysicalBody> disabledBodies;
        private readonly List<PhysicalBody> enabledBodies;
        private readonly bool giveLayerDepthToObjects;

        public EscherianTriggerRegion(Level level, Vertices vertices, Vector2 center, List<PhysicalBody> enabledBodies, List<PhysicalBody> disabledBodies, float layerDepth)
            : this(level, vertices, center, enabledBodies, disabledBodies, layerDepth, false, false)
        {
        }

        public EscherianTriggerRegion(Level level, Vertices vertices, Vector2 center, List<PhysicalBody> enabledBodies, List<PhysicalBody> disabledBodies, float layerDepth, bool neverDetectObjects)
            : this(level, vertices, center, enabledBodies, disabledBodies, layerDepth, neverDetectObjects, false)
        {
        }

        public EscherianTriggerRegion(Level level, Vertices vertices, Vector2 center, List<PhysicalBody> enabledBodies, List<PhysicalBody> disabledBodies, float layerDepth, bool neverDetectObjects, bool giveLayerDepthToObjects)
            : base(level, layerDepth, vertices, center, false)
        {
            this.enabledBodies = enabledBodies;
            this.disabledBodies = disabledBodies;
            this.giveLayerDepthToObjects = giveLayerDepthToObjects;
            NeverDetectObjects = neverDetectObjects;
            StaticListIndex = AllRegions.Count;
            AllRegions.Add(this);
        }

        public void ApplyToDynamicBody(DynamicBody body)
        {
            if (giveLayerDepthToObjects || body is Player)
                body.LayerDepth = LayerDepth;
            for (int i = 0; i < enabledBodies.Count; i++)
                body.ResetCollisionWith(enabledBodies[i].body);
            for (int i = 0; i < disabledBodies.Count; i++)
                body.IgnoreCollisionWith(disabledBodies[i].body);
        }

        /// <summary>
        /// Applies the region once to each body that enters it. As with a chain's links, a body
        /// keeps the region it took while it stays inside that one, so of regions at the same spot
        /// the one it met first holds; while rewinding, the bodies' histories restore the region
        /// they were in.
        /// </summary>
        public override void Update()
        {
            if (TimeBacktracker.IsActive())
                return;
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody body = level.DynamicBodies[i];
                if (body.body == null || body.IgnoreETRs || (NeverDetectObjects && !(body is Player)))
                    continue;
                Vector2 position = body.body.Position;
                if (body.ContainingETR != null && body.ContainingETR.IsInsideRegion(ref position))
                    continue;
                if (IsInsideRegion(ref position))
                {
                    body.ContainingETR = this;
                    ApplyToDynamicBody(body);
                }
            }
        }
    }
}
