using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities.Tests
{
    [TestFixture]
    public class LineTests
    {
        [Test]
        public void InsertSmoothPointsKeepsEveryOriginalPoint()
        {
            Vector2F[] corners = { new Vector2F(0, 0), new Vector2F(4, 0), new Vector2F(4, 4) };
            foreach (bool loop in new[] { false, true })
            {
                PolyLine line = new PolyLine(corners);
                line.InsertSmoothPoints(loop);
                // A midpoint follows each point but the last of an open line.
                Assert.AreEqual(loop ? 6 : 5, line.Count);
                for (int i = 0; i < corners.Length; i++)
                    Assert.AreEqual(corners[i], line[2 * i]);
            }
        }

        [Test]
        public void SmoothPerpendicularsWrapsAroundASmallLoop()
        {
            // Seven weights reach past all three points of the loop either way.
            TextureStrip strip = new TextureStrip(new[] { new Vector2F(0, 0), new Vector2F(4, 0), new Vector2F(4, 4) }, 2, true);
            strip.SmoothPerpendiculars(new float[] { 1, 1, 1, 1, 1, 1, 1 });
            Assert.AreEqual(4, strip.Count);
            Assert.AreEqual(strip[0].TopPoint, strip[3].TopPoint);
        }
    }
}
