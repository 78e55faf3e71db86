/*
 * Holds a snapshot of a body's force, torque, layer depth, containing-region index and enabled
 * flag, stamped with GameClock.BacktrackNow and linked newest-first through Next.
 */
using Microsoft.Xna.Framework;
namespace TheBridge.Clock
{
    class GenericDBUncommonState
    {
        public int ContainingETRIndex;
        public bool Enabled;
        public Vector2 Force;
        public float LayerDepth;
        public GenericDBUncommonState Next;
        public long TimeStamp;
        public float Torque;

        public void Reset(Vector2 force, float torque, float layerDepth, int containingETRIndex, bool enabled)
        {
            TimeStamp = GameClock.BacktrackNow;
            Force = force;
            Torque = torque;
            LayerDepth = layerDepth;
            ContainingETRIndex = containingETRIndex;
            Enabled = enabled;
        }

        /// <summary>
        /// Only depth, region index (-1 for none) and Enabled are compared, all exactly. Force and
        /// torque are not compared, so a change in them alone adds no record.
        /// </summary>
        public bool Equals(LevelObjects.PhysicalObjects.DynamicBody dynamicBody)
        {
            return LayerDepth == dynamicBody.LayerDepth && ContainingETRIndex == 
                (dynamicBody.ContainingETR == null ? -1 : dynamicBody.ContainingETR.StaticListIndex) 
                && Enabled == dynamicBody.body.Enabled;
        }
    }
}
