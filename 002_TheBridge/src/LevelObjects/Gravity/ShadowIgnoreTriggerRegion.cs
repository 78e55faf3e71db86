/*
 * On each update while IsOn is set, checks every dynamic body of the level and gives the ones
 * inside this polygon its shadow-ignore regions. A body qualifies by the single point at its
 * physics position, not by its whole shape. With the second constructor it must also touch one of
 * the listed bodies. Regions are appended to the body's list in the order given, each index at
 * most once, and nothing here removes them.
 */
using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// While on, a dynamic body inside it collects its shadow-ignore regions until the level
    /// resets. With a body list, only a body touching one of those bodies collects them.
    /// </summary>
    class ShadowIgnoreTriggerRegion : PolygonRegion
    {
        public bool IsOn = true;

        /// <summary>
        /// The second constructor passes its single region through the params form, so in that case
        /// this is a one-element array.
        /// </summary>
        private readonly ShadowIgnoreRegion[] regions;
        /// <summary>
        /// Null when built without a list, and then no contact is required.
        /// </summary>
        private readonly List<PhysicalBody> requiredContacts;

        public ShadowIgnoreTriggerRegion(Level level, Vertices vertices, Vector2 center, params ShadowIgnoreRegion[] regions)
            : base(level, 0f, vertices, center, false)
        {
            this.regions = regions;
        }

        public ShadowIgnoreTriggerRegion(Level level, Vertices vertices, Vector2 center, ShadowIgnoreRegion region, List<PhysicalBody> requiredContacts)
            : this(level, vertices, center, region)
        {
            this.requiredContacts = requiredContacts;
        }

        public override void Update()
        {
            if (!IsOn)
                return;
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody body = level.DynamicBodies[i];
                // A body without a physics body is skipped.
                if (body.body == null)
                    continue;
                Vector2 position = body.body.Position;
                if (!IsInsideRegion(ref position) || (requiredContacts != null && !TouchesRequiredBody(body)))
                    continue;
                for (int j = 0; j < regions.Length; j++)
                {
                    // The index set keeps a region from entering the linked list twice when the
                    // body stays inside for many updates.
                    if (!body.ShadowIgnoreRegionIndexHash.Contains(regions[j].Index))
                    {
                        body.ShadowIgnoreRegionIndexHash.Add(regions[j].Index);
                        body.ShadowIgnoreRegions.AddLast(regions[j]);
                    }
                }
            }
        }

        private bool TouchesRequiredBody(DynamicBody body)
        {
            for (ContactEdge edge = body.body.ContactList; edge != null; edge = edge.Next)
            {
                // Farseer lists contacts whose bounding boxes overlap before the shapes meet, so
                // only contacts that are actually touching count.
                if (!edge.Contact.IsTouching())
                    continue;
                for (int i = 0; i < requiredContacts.Count; i++)
                {
                    if (requiredContacts[i].body == edge.Other)
                        return true;
                }
            }
            return false;
        }
    }
}
