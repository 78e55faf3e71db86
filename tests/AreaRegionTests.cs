/*
 * Checks ContainingArea as a union of areas. A point is inside when any member holds it, edge
 * points included, and an empty union holds nothing. RandomPoint with index 3 over two members
 * always lands in member 1 and never in member 0, so the index wraps by the member count (3 mod 2
 * is 1).
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Mathematics.AreaRegions;
using Xunit;

namespace TheBridge.Tests
{
    public class AreaRegionTests
    {
        [Fact]
        public void ContainingAreaHoldsPointsOfAnyMemberEdgesIncluded()
        {
            ContainingArea area = new ContainingArea(new RectangleArea(0, 0, 10, 5));
            area.Add(new CircleArea(new Vector2(100, 100), 4));

            Assert.True(area.Contains(new Vector2(10, 5)));
            // (103, 100) is 3 from the centre, inside radius 4; (105, 100) below is 5 away,
            // outside.
            Assert.True(area.Contains(new Vector2(103, 100)));
            Assert.False(area.Contains(new Vector2(11, 2)));
            Assert.False(area.Contains(new Vector2(105, 100)));
            Assert.False(new ContainingArea().Contains(Vector2.Zero));
        }

        [Fact]
        public void RandomPointsFallInsideTheMemberTheIndexWrapsTo()
        {
            ContainingArea area = new ContainingArea(new RectangleArea(0, 0, 10, 5));
            area.Add(new CircleArea(new Vector2(100, 100), 4));
            // The fixed seed keeps the fifty draws the same on every run.
            Random random = new Random(7);
            Vector2 point = Vector2.Zero;
            for (int i = 0; i < 50; i++)
            {
                area.RandomPoint(ref point, random, 3);
                Assert.True(area[1].Contains(ref point));
                Assert.False(area[0].Contains(ref point));
            }
        }
    }
}
