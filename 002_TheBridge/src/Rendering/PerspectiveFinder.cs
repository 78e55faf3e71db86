/*
 * Supplies one fixed offset of (20, 40); every call returns the same read-only vector.
 */
using Microsoft.Xna.Framework;
using TheBridge.Cameras;

namespace TheBridge.Rendering
{
    static class PerspectiveFinder
    {
        static readonly Vector2 OffsetVector = new Vector2(20, 40);
        public static Vector2 GetOffsetVector()
        {
            return OffsetVector;
        }
    }
}
