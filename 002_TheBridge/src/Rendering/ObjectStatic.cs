using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace TheBridge.Rendering
{
    /// <summary>
    /// Collision outlines of the images that level geometry is built from. The source art of these
    /// images is missing, so each outline is the plainest shape that the placements, sizes and
    /// regions of the levels using it describe, kept in the table below in level units: a box, a
    /// frame's corner or side laid from a 178-unit cell (turned a quarter turn at a time), a disc,
    /// a half ring, or a level's ground, whole or a piece of it, in that level's coordinates: a
    /// polygon (a room cut through to its inside from an outer box, a floor, a box with sloping
    /// ends) or a closed round room. Sizes follow the spacing the levels place them at (e.g.
    /// horizontal platforms 360 apart, grid pieces one 178-unit cell, frame pieces running on to
    /// the next). Outlines are centred on their own centroid, so Platform and Block use them as
    /// body-local shapes; a corner or side lies where
    /// its level places its cell and a ground where its level puts it, each less the move Platform
    /// gives an outline that is not centred. The outlines are shared: callers copy before changing
    /// them.
    /// </summary>
    internal static class ObjectStatic
    {
        private enum Shape { Box, Corner, Side, RoundEnd, HalfRing, Ground, Ring }

        private static readonly object[][] Table =
        {
            // image, shape, width, height, quarter turns[, numbers of the shape]
            // World1Level2's floor and ceiling: its block's lift waits for a player standing below
            // 835 or above 165, i.e. on a surface 10 from the centre lines at 900 and 100.
            new object[] { ImageType.PlatformHorzCollide, Shape.Box, 360f, 20f, 0 },
            new object[] { ImageType.PlatformHorzCust1Collide, Shape.Box, 360f, 40f, 0 },
            // The same piece upright: the hub stacks it 360 apart, and World1Level2's three at 230
            // apart then close its left side from floor to ceiling.
            new object[] { ImageType.PlatformVertCollide, Shape.Box, 20f, 360f, 0 },
            new object[] { ImageType.PlatformVertShortCollide, Shape.Box, 40f, 115f, 0 },
            new object[] { ImageType.Platform_178_178_HorzCollide, Shape.Box, 178f, 178f, 0 },
            new object[] { ImageType.Platform_178_178_VertCollide, Shape.Box, 178f, 178f, 0 },
            // World3Level5's cut platform: the upper half of its cell, level with the bar it starts,
            // whose top the player's start stands on.
            new object[] { ImageType.Platform_178_178_HorzCollide_Cut, Shape.Side, 178f, 89f, 1, new[] { 89f } },
            new object[] { ImageType.Platform_178_178_VertCollide_Cut, Shape.Box, 89f, 178f, 0 },
            // World1Level2's middle row, 200 apart from its left wall to the round block that ends it
            // and the round of its loop, 400 to 600 high, the slot its block slides in left between.
            // The round block is square on its left half, flush with the block beside it, and round
            // on its right half about the focus of the retention region over that half, where the
            // level places it (with the image origin it gives, 240 x 280).
            new object[] { ImageType.BlockCollide, Shape.Box, 200f, 200f, 0 },
            new object[] { ImageType.BlockCircleCollide, Shape.RoundEnd, 200f, 200f, 0, new[] { 240f, 280f } },
            // World1Level2's sliding door, resting at 645 on the floor and at 355 under the ceiling,
            // through the 20-wide slot of the middle row; thin enough for its lift to raise it.
            new object[] { ImageType.W1L2BlockCollide, Shape.Box, 16f, 490f, 0 },
            // World1Level2's loop: round its PlayerRetentionRegion's focus (740, 500), 390 from the
            // floor and ceiling it joins at x 740 (the region's outer radius), as thick as they are,
            // its ends running on inside them for 115.1 and 117, which puts its centroid where the
            // level places it, 205 right of and 0.5 above the focus.
            new object[] { ImageType.HalfLoopCollide, Shape.HalfRing, 410f, 20f, 0, new[] { 115.1f, 117f } },
            // World3Level5's frame, its inside faces half a cell in from the level's edges, at 89 and
            // 1513, 89 and 979, where its slowdown regions and invisible walls begin and its key and
            // grey ball rest. A corner piece runs along both sides to the side piece 445 from the
            // corner, rounded inside round the focus of the corner's retention region, 178 away.
            new object[] { ImageType.quarterSqCircle_collide, Shape.Corner, 178f, 178f, 0, new[] { 356f, 178f } },
            new object[] { ImageType.quarterSqCircle_2_collide, Shape.Corner, 178f, 178f, 1, new[] { 356f, 178f } },
            new object[] { ImageType.quarterSqCircle_3_collide, Shape.Corner, 178f, 178f, 2, new[] { 356f, 178f } },
            new object[] { ImageType.quarterSqCircle_4_collide, Shape.Corner, 178f, 178f, 3, new[] { 356f, 178f } },
            // Its side pieces run on along the frame both ways to the middle of their side, 267 from
            // their centre: one image serves both ends of the top and of the bottom, and the player
            // passes the invisible walls there.
            new object[] { ImageType.spline178_collide, Shape.Side, 178f, 178f, 0, new[] { 267f } },
            new object[] { ImageType.spline178_2_collide, Shape.Side, 178f, 178f, 1, new[] { 267f } },
            new object[] { ImageType.spline178_3_collide, Shape.Side, 178f, 178f, 3, new[] { 267f } },
            new object[] { ImageType.spline178_4_collide, Shape.Side, 178f, 178f, 2, new[] { 267f } },
            // The hub's ground: 930 x 200 pieces at the heights the hub places them (each again
            // where its wrap seams and the finale repeat it, at the same spacing), whose ends meet
            // their neighbours' tops, so the player walks over every join. Ground3, placed three
            // times, and Ground5, lower than both its neighbours, stay boxes. Where a piece's end
            // stands above its neighbour, the end runs down to the neighbour's top at 1 in 4;
            // where it lies below Ground3, it rises to Ground3's top where Ground3 ends. The rest
            // are given in the hub's coordinates as placed, which Platform moves by (-84, -72).
            new object[] { ImageType.HubWorldGround1, Shape.Ground, -535f, 496f, 0, new[] { -916f, 539.3f, -630.8f, 468f, -434f, 468f, 14f, 580f, 14f, 668f, -916f, 668f } },
            new object[] { ImageType.HubWorldGround2, Shape.Ground, -1465.65f, 567.3f, 0, new[] { -1846.65f, 499f, -1817f, 499f, -1655.8f, 539.3f, -916.65f, 539.3f, -916.65f, 739.3f, -1846.65f, 739.3f } },
            new object[] { ImageType.HubWorldGround3, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround4, Shape.Ground, -3191f, 517.7f, 0, new[] { -3572f, 499.65f, -3532.2f, 489.7f, -2679.2f, 489.7f, -2642f, 499f, -2642f, 689.7f, -3572f, 689.7f } },
            new object[] { ImageType.HubWorldGround5, Shape.Box, 930f, 200f, 0 },
            new object[] { ImageType.HubWorldGround6, Shape.Ground, -4645.251f, 523.35f, 0, new[] { -5026.251f, 495.35f, -4113.451f, 495.35f, -4096.251f, 499.65f, -4096.251f, 695.35f, -5026.251f, 695.35f } },
            new object[] { ImageType.HubWorldGround7, Shape.Ground, -5168.345f, 498.55f, 0, new[] { -5549.345f, 397f, -5257f, 397f, -4962.8f, 470.55f, -4718.545f, 470.55f, -4619.345f, 495.35f, -4619.345f, 670.55f, -5549.345f, 670.55f } },
            new object[] { ImageType.HubWorldGround8, Shape.Ground, 1489f, 534f, 0, new[] { 1108f, 580f, 1404f, 506f, 1850f, 506f, 2038f, 553f, 2038f, 706f, 1108f, 706f } },
            // The hub house's upper floor, the house placed at (750, 230), which Platform moves by
            // (-577.0, -489.9): its top under the feet of the player that the hub puts beside the
            // World 2 and World 3 doors (327.3), as thick as the house's floor boards elsewhere (40),
            // from left of the World 3 door (500) into the right wall (995). Between it and the
            // ledge of the left wall (334) the storey is open to the ground floor, so turning gravity
            // round takes the player up to it and back.
            new object[] { ImageType.HouseForeground, Shape.Ground, 172.989f, -259.943f, 0, new[] { 500f, 327.3f, 1020f, 327.3f, 1020f, 367.3f, 500f, 367.3f } },
            // World2Level6's ground, placed at (968, 124) a quarter turn round, which Platform moves
            // by (40, -20): under its upward gravity, the beam its ball rests against at 348, from
            // the right edge of its bounds at 911 to their left one above the key's column, 135,
            // short of the column's face at 89 by more than the player's width.
            new object[] { ImageType.W1L5Background2, Shape.Ground, 1008f, 104f, 1, new[] { 135f, 308f, 911f, 308f, 911f, 348f, 135f, 348f } },
            // World2Level2's ground, placed at (-93, 45), which Platform moves by (-25, -45): a floor
            // under its doors and the mirrored key and ball chain at 438, across the level between
            // its fall regions, and the wall at 1173 that its turned door, button and key chain
            // stand on, up to the top fall region.
            new object[] { ImageType.W4L1Background1, Shape.Ground, -118f, 0f, 0, new[] { -341f, 438f, 1173f, 438f, 1173f, -445f, 1213f, -445f, 1213f, 478f, -341f, 478f } },
            // World4Level1's ground, placed at (0, 0), which Platform moves by (-25, -45): the plate
            // that holds its key and mirrored ball where the level puts them under its upward
            // gravity, its underside on the ball's top (643 - 29), one cell wide over the key's
            // length and the ball, until the veil turns that gravity and they fall off.
            new object[] { ImageType.W4LABackground1, Shape.Ground, -25f, -45f, 0, new[] { 493f, 574f, 671f, 574f, 671f, 614f, 493f, 614f } },
            // World4Level2's ground, placed at (0, 0), which Platform moves by 5/7 of its image
            // origin (89, 89) and by (20, 40): a closed room whose walls run under the feet of its
            // player, doors and ball where they stand (50 below their centres, the ball's 58), the
            // turned door's wall at 507, joined where they meet; a step at 510 down to 910 under
            // the mirrored key, where the level's mirrored 3x3 boxes stand; in that wall, a recess
            // back to 549, where the mirrored button (544, 98) sits against the ground, from the
            // box above it (37) to a ball's radius (58) below the button's end (127), so the ball
            // can press it; where the slope meets the step, a cut round the mirrored ball's place
            // (407.5, 794.2), 58 to each side of it and below it, so the ball starts free of the
            // ground.
            new object[] { ImageType.W3L1Piece1, Shape.Ground, -83.571f, -103.571f, 0, new[] { 27.7f, -282.9f, 957f, -282.9f, 957f, 1010f, 27.7f, 1010f, 27.7f, -282.9f,
                127.7f, 362.2f, 349.5f, 694.9f, 349.5f, 852.2f, 465.5f, 852.2f, 465.5f, 809.7f, 510f, 821.2f, 510f, 910f, 757.1f, 910f, 857f, 564.7f, 664.8f, 227.7f, 507f, 217.9f, 507f, 185f, 549f, 185f, 549f, 37f, 507f, 37f, 507f, -182.9f, 127.7f, 362.2f } },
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
                if ((Shape)row[1] == Shape.Corner || (Shape)row[1] == Shape.Side)
                    // Platform moves an outline that is not centred on its centroid by half its
                    // image's origin, a quarter of the image, and by the perspective offset; a cell
                    // piece is kept that far the other way from its cell's centre.
                    centre = new Vector2((float)row[2], (float)row[3]) / 4 + PerspectiveFinder.GetOffsetVector();
                if ((Shape)row[1] == Shape.RoundEnd)
                    // Kept as far from the round's centre as Platform moves it by half its image origin.
                    centre = new Vector2(((float[])row[5])[0], ((float[])row[5])[1]) / 2 + PerspectiveFinder.GetOffsetVector();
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
            return outlines.TryGetValue(imageType, out vertices) ? vertices : outlines[ImageType.Platform_178_178_HorzCollide];
        }

        private static Vertices Build(Shape shape, float width, float height, int quarterTurns, float[] numbers)
        {
            Vertices vertices = new Vertices();
            float w = width / 2, h = height / 2, cell = BoxStatic.GridSize / 2;
            const int steps = 8;
            switch (shape)
            {
                case Shape.Box:
                    vertices = PolygonTools.CreateRectangle(w, h);
                    break;
                case Shape.RoundEnd:
                    // A box whose right half is a half disc about its centre.
                    for (int i = 0; i <= 2 * steps; i++)
                        vertices.Add(Arc(Vector2.Zero, w, -MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    vertices.Add(new Vector2(-w, h));
                    vertices.Add(new Vector2(-w, -h));
                    break;
                case Shape.Corner:
                    // A frame's corner at the cell's upper right, its inside faces through the
                    // cell's centre, running on to the first number from it, the inside corner
                    // rounded by a quarter circle of the second number's radius.
                    vertices.Add(new Vector2(cell, -cell));
                    vertices.Add(new Vector2(cell, numbers[0]));
                    vertices.Add(new Vector2(0, numbers[0]));
                    for (int i = 0; i <= steps; i++)
                        vertices.Add(Arc(new Vector2(-numbers[1], numbers[1]), numbers[1], -i * MathHelper.PiOver2 / steps));
                    vertices.Add(new Vector2(-numbers[0], 0));
                    vertices.Add(new Vector2(-numbers[0], -cell));
                    break;
                case Shape.Side:
                    // The left half of a cell, running up and down to the number from its centre.
                    vertices.Add(new Vector2(-cell, -numbers[0]));
                    vertices.Add(new Vector2(0, -numbers[0]));
                    vertices.Add(new Vector2(0, numbers[0]));
                    vertices.Add(new Vector2(-cell, numbers[0]));
                    break;
                case Shape.HalfRing:
                    // The right half of a ring of outer radius width and thickness height, its ends
                    // running on straight to the left, the lower (+y) one for the first number, the
                    // upper for the second.
                    vertices.Add(new Vector2(-numbers[1], -width));
                    for (int i = 0; i <= 2 * steps; i++)
                        vertices.Add(Arc(Vector2.Zero, width, -MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    vertices.Add(new Vector2(-numbers[0], width));
                    vertices.Add(new Vector2(-numbers[0], width - height));
                    for (int i = 2 * steps; i >= 0; i--)
                        vertices.Add(Arc(Vector2.Zero, width - height, -MathHelper.PiOver2 + i * MathHelper.PiOver2 / steps));
                    vertices.Add(new Vector2(-numbers[1], height - width));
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
