using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace TheBridge.Rendering
{
    /// <summary>
    /// The level grid: one cell is 178 units. Box outlines are rectangles centred on the origin,
    /// box{W}by{H} being W cells wide and H cells high, "p5" a half and "p3" a third.
    /// </summary>
    internal static class BoxStatic
    {
        public const float GridSize = 178f;
        private static Vector2[] sizes;

        public static void Load()
        {
            string[] names = Enum.GetNames(typeof(BoxType));
            sizes = new Vector2[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                string[] parts = names[i].Substring(3).Split(new[] { "by" }, StringSplitOptions.None);
                sizes[i] = new Vector2(ParseCells(parts[0]), ParseCells(parts[1])) * GridSize;
            }
        }

        private static float ParseCells(string text)
        {
            if (text == "p5") return 0.5f;
            if (text == "p3") return 1 / 3f;
            return float.Parse(text);
        }

        public static Vector2 FromGridPosition(float x, float y)
        {
            return new Vector2(x, y) * GridSize;
        }

        /// <summary>
        /// A fresh rectangle each call, so a caller may change it.
        /// </summary>
        public static Vertices Get(BoxType boxType)
        {
            if (sizes == null) Load();
            Vector2 half = sizes[(int)boxType] / 2;
            return PolygonTools.CreateRectangle(half.X, half.Y);
        }
    }
}
