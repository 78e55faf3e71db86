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
    /// Platform and Block use it as a body-local shape, but a whole-level ground: the plainest
    /// shape that carries and encloses what its level places (a polygon, a room cut through from
    /// an outer box, or a closed round room), given in level coordinates less where the level's
    /// platform puts the body's origin. The outlines are shared: callers copy before changing them.
    /// </summary>
    internal static class ObjectStatic
    {
        private enum Shape { Box, QuarterDisc, Fillet, Disc, HalfRing, Ground, Ring }

        private static readonly object[][] Table =
        {
            // image, shape, width, height, quarter turns[, numbers of the shape]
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
            // World4Level1's ground, placed at (0, 0), which Platform moves by (-25, -45): the plate
            // that holds its key and mirrored ball where the level puts them under its upward
            // gravity, its underside on the ball's top (643 - 29), one cell wide over the key's
            // length and the ball, until the veil turns that gravity and they fall off.
            new object[] { ImageType.W4LABackground1, Shape.Ground, -25f, -45f, 0, new[] { 493f, 574f, 671f, 574f, 671f, 614f, 493f, 614f } },
            // World4Level2's ground, placed at (0, 0), which Platform moves by 5/7 of its image
            // origin (89, 89) and by (20, 40): a closed room whose walls run under the feet of its
            // player, doors and ball where they stand (50 below their centres, the ball's 58), the
            // turned door's wall at 507, joined where they meet; a step at 510 down to 910 under
            // the mirrored key, where the level's mirrored 3x3 boxes stand.
            new object[] { ImageType.W3L1Piece1, Shape.Ground, -83.571f, -103.571f, 0, new[] { 27.7f, -282.9f, 957f, -282.9f, 957f, 1010f, 27.7f, 1010f, 27.7f, -282.9f,
                127.7f, 362.2f, 417.9f, 797.5f, 510f, 821.2f, 510f, 910f, 757.1f, 910f, 857f, 564.7f, 664.8f, 227.7f, 507f, 217.9f, 507f, -182.9f, 127.7f, 362.2f } },
            // World4Level3's ground, placed at (-1, 2), which Platform moves by (-25, -45): the
            // round room of its camera's centre (40, 0) whose floor is under the player's feet at
            // 358.5 and whose wall is under its doors.
            new object[] { ImageType.W4L6GlobalBackground, Shape.Ring, 358.5f, 40f, 0, new[] { 40f, 0f, -26f, -43f } },
            // World4Level3's S curve for its ball, placed at (82, -68), which Platform moves by
            // (-25, -45): a closed room with the ball's floor (58 under it) on the right, the
            // button's floor a step up on the left, one ball's width wide, as far from the left
            // wall as the ball's radius, and a ceiling one cell above it.
            new object[] { ImageType.W4L6MiddleBackground, Shape.Ground, 57f, -113f, 0, new[] { -588f, -508.5f, 634.4f, -508.5f, 634.4f, 339f, -588f, 339f, -588f, -508.5f,
                -488f, -408.5f, -488f, -230.5f, -372f, -230.5f, -372f, 239f, 534.4f, 239f, 534.4f, -408.5f, -488f, -408.5f } },
            // World4Level6's sliding block, running in the 30-high slot its two cage boxes leave: as
            // wide as the stops it slides between leave it to rest at 688 and 1089, where the level
            // places it, its dust (282 ahead of its centre) just beyond its face.
            new object[] { ImageType.W4LDBlockCollide, Shape.Box, 550f, 28f, 0 },
        };

        private static Dictionary<ImageType, Vertices> outlines;

        public static void ObjectLoader()
        {
            outlines = new Dictionary<ImageType, Vertices>();
            foreach (object[] row in Table)
            {
                Vertices vertices = Build((Shape)row[1], (float)row[2], (float)row[3], (int)row[4], row.Length > 5 ? (float[])row[5] : null);
                Vector2 centre = -vertices.GetCentroid();
                if ((Shape)row[1] != Shape.Ground && (Shape)row[1] != Shape.Ring)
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

        private static Vertices Build(Shape shape, float width, float height, int quarterTurns, float[] numbers)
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
                case Shape.Ground:
                    // The numbers are the polygon's corners in level coordinates; (width, height) is
                    // where the level's placement puts the body's own origin, and the quarter turns
                    // are the body's, undone here.
                    for (int i = 0; i < numbers.Length; i += 2)
                        vertices.Add(new Vector2(numbers[i] - width, numbers[i + 1] - height));
                    quarterTurns = -quarterTurns;
                    break;
                case Shape.Ring:
                    // A closed round room of inner radius width and walls height thick, centred on
                    // the first two numbers in level coordinates, the body's origin placed at the
                    // last two; one outline, cut through at its top.
                    Vector2 middle = new Vector2(numbers[0] - numbers[2], numbers[1] - numbers[3]);
                    for (int i = 0; i <= 16 * steps; i++)
                        vertices.Add(Arc(middle, width + height, -MathHelper.PiOver2 + i % (16 * steps) * MathHelper.Pi / (8 * steps)));
                    for (int i = 16 * steps; i >= 0; i--)
                        vertices.Add(Arc(middle, width, -MathHelper.PiOver2 + i % (16 * steps) * MathHelper.Pi / (8 * steps)));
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
