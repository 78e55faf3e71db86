/*
 * Holds the changing state of one shadow point: position, a previous position, normal, layer
 * depth, angle and a relative transparency. The transparency only advances when Update is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Hub;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.Mechanics
{
    class ShadowPoint
    {
        public Vector2 Position;
        /// <summary>
        /// Strictly used to determine z-order
        /// </summary>
        public Vector2 PreviousPosition;
        public Vector2 Normal;
        public float LayerDepth;
        public float Angle;
        public tfloat RelativeTransparency;

        public ShadowPoint()
        {
            Position = new Vector2();
            // Both components start at -100000000, far from any ordinary position, until a real
            // previous position is assigned.
            PreviousPosition = new Vector2(-100000000);
            Normal = new Vector2();
            LayerDepth = -1;
            Angle = 0;

            RelativeTransparency = new tfloat(1);
        }

        public void Update()
        {
            RelativeTransparency.Update();
        }
    }
}
