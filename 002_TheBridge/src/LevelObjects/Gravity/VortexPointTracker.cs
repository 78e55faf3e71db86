/*
 * Pairs a Vortex with a list of world-space points; the constructor starts the list empty, and
 * both fields are public and mutable.
 */
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TheBridge.LevelObjects.Gravity
{
    class VortexPointTracker
    {
        public Vortex Vortex;
        public List<Vector2> WorldPoints;

        public VortexPointTracker(Vortex vortex)
        {
            Vortex = vortex;
            WorldPoints = new List<Vector2>();
        }
    }
}
