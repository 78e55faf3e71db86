using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace TheBridge.Rendering
{
    /// <summary>
    /// Collision outlines of the images that level geometry is built from. The source art of these
    /// images is missing, so each outline is the plainest shape its name and size describe, kept in
    /// the table below in level units: a box, a quarter disc or the fillet a quarter disc leaves in
    /// its cell (turned a quarter turn more for each _2, _3, _4), a disc, or a half ring. Sizes
    /// follow the spacing the levels place them at (e.g. horizontal platforms 360 apart, vertical
    /// ones 230, grid pieces one 178-unit cell). Every outline is centred on its own centroid, so
    /// Platform and Block use it as a body-local shape. The outlines are shared: callers copy
    /// before changing them.
    /// </summary>
    internal static class ObjectStatic
    {
        private enum Shape { Box, QuarterDisc, Fillet, Disc, HalfRing }

        private static readonly object[][] Table =
        {
            // image, shape, width, height, quarter turns
            new object[] { ImageType.PlatformHorzCollide, Shape.Box, 360f, 40f, 0 },
            new object[] { ImageType.PlatformHorzCust1Collide, Shape.Box, 360f, 40f, 0 },
            new object[] { ImageType.PlatformVertCollide, Shape.Box, 40f, 230f, 0 },
            new object[] { ImageType.PlatformVertShortCollide, Shape.Box, 40f, 115f, 0 },
            new object[] { ImageType.Platform_178_178_HorzCollide, Shape.Box, 178f, 178f, 0 },
            new object[] { ImageType.Platform_178_178_VertCollide, Shape.Box, 178f, 178f, 0 },
            new object[] { ImageType.Platform_178_178_HorzCollide_Cut, Shape.Box, 178f, 89f, 0 },
            new object[] { ImageType.Platform_178_178_VertCollide_Cut, Shape.Box, 89f, 178f, 0 },
            new object[] { ImageType.BlockCollide, Shape.Box, 178f, 178f, 0 },
            new object[] { ImageType.BlockCircleCollide, Shape.Disc, 178f, 178f, 0 },
            new object[] { ImageType.HalfLoopCollide, Shape.HalfRing, 450f, 40f, 0 },
            new object[] { ImageType.quarterSqCircle_collide, Shape.QuarterDisc, 178f, 178f, 0 },
            new object[] { ImageType.quarterSqCircle_2_collide, Shape.QuarterDisc, 178f, 178f, 1 },
            new object[] { ImageType.quarterSqCircle_3_collide, Shape.QuarterDisc, 178f, 178f, 2 },
            new object[] { ImageType.quarterSqCircle_4_collide, Shape.QuarterDisc, 178f, 178f, 3 },
            new object[] { ImageType.spline178_collide, Shape.Fillet, 178f, 178f, 0 },
            new object[] { ImageType.spline178_2_collide, Shape.Fillet, 178f, 178f, 1 },
            new object[] { ImageType.spline178_3_collide, Shape.Fillet, 178f, 178f, 2 },
            new object[] { ImageType.spline178_4_collide, Shape.Fillet, 178f, 178f, 3 },
            new object[] { ImageType.HubWorldGround1, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround2, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround3, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround4, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround5, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround6, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround7, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround8, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HouseForeground, Shape.Box, 1000f, 40f, 0 },
            new object[] { ImageType.W1L5Background2, Shape.Box, 1780f, 40f, 0 },
            new object[] { ImageType.W4L1Background1, Shape.Box, 1780f, 40f, 0 },
            new object[] { ImageType.W4LABackground1, Shape.Box, 1780f, 40f, 0 },
            new object[] { ImageType.W4L6GlobalBackground, Shape.Box, 1780f, 40f, 0 },
            new object[] { ImageType.W4L6MiddleBackground, Shape.Box, 1780f, 40f, 0 },
        };

        private static Dictionary<ImageType, Vertices> outlines;

        public static void ObjectLoader()
        {
            outlines = new Dictionary<ImageType, Vertices>();
            foreach (object[] row in Table)
            {
                Vertices vertices = Build((Shape)row[1], (float)row[2], (float)row[3], (int)row[4]);
                Vector2 centre = -vertices.GetCentroid();
                vertices.Translate(ref centre);
                outlines[(ImageType)row[0]] = vertices;
            }
        }

        /// <summary>
        /// An image without an outline in the table gets a one-cell box.
        /// </summary>
        public static Vertices GetVertices(ImageType imageType)
        {
            if (outlines == null) ObjectLoader();
            Vertices vertices;
            return outlines.TryGetValue(imageType, out vertices) ? vertices : outlines[ImageType.BlockCollide];
        }

        private static Vertices Build(Shape shape, float width, float height, int quarterTurns)
        {
            Vertices vertices = new Vertices();
            float w = width / 2, h = height / 2;
            const int steps = 8;
            switch (shape)
            {
                case Shape.Box:
                    vertices = PolygonTools.CreateRectangle(w, h);
                    break;
                case Shape.Disc:
                    for (int i = 0; i < 4 * steps; i++)
                        vertices.Add(Arc(Vector2.Zero, w, i * MathHelper.PiOver2 / steps));
                    break;
                case Shape.QuarterDisc:
                    // Corner at the cell's lower left, arc toward the upper right.
                    vertices.Add(new Vector2(-w, h));
                    for (int i = 0; i <= steps; i++)
                        vertices.Add(Arc(new Vector2(-w, h), width, -i * MathHelper.PiOver2 / steps));
                    break;
                case Shape.Fillet:
                    // The cell less a quarter disc centred on its upper right corner.
                    vertices.Add(new Vector2(-w, h));
                    vertices.Add(new Vector2(w, h));
                    for (int i = 1; i <= steps; i++)
                        vertices.Add(Arc(new Vector2(w, -h), width, MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    break;
                case Shape.HalfRing:
                    // The right half of a ring of outer radius width and thickness height.
                    for (int i = 0; i <= 2 * steps; i++)
                        vertices.Add(Arc(Vector2.Zero, width, -MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    for (int i = 2 * steps; i >= 0; i--)
                        vertices.Add(Arc(Vector2.Zero, width - height, -MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    break;
            }
            Matrix turn = Matrix.CreateRotationZ(quarterTurns * MathHelper.PiOver2);
            for (int i = 0; i < vertices.Count; i++)
                vertices[i] = Vector2.Transform(vertices[i], turn);
            // Outlines are kept counter-clockwise, as polygon shapes expect.
            if (vertices.GetSignedArea() < 0)
                vertices.Reverse();
            return vertices;
        }

        private static Vector2 Arc(Vector2 centre, float radius, float angle)
        {
            return centre + radius * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
