/*
 * Checks that Interpolator blends Vector3F points placed at scalar positions, using the linear
 * blend function. Points are added as value and position pairs, and Interpolate is queried at a
 * position. The expected values match a straight-line blend between the two points whose positions
 * bracket the query. Queries outside the covered range give the first or last value. The second
 * test adds the same points in a different order and expects identical results.
 */
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities.Tests
{
    [TestFixture]
    public class InterpolatorTests
    {
        [Test]
        public void Interpolate()
        {
            Interpolator<Vector3F> i = new Interpolator<Vector3F>();
            i.AddPoint(Vector3F.Zero, 0);
            i.AddPoint(new Vector3F(1, 0, 0), 2);
            i.AddPoint(new Vector3F(3, 0, 0), 4);
            i.AddPoint(new Vector3F(5, 0, 0), 5);

            // Queries before the first position or after the last return the end values unchanged.
            Assert.AreEqual(Vector3F.Zero, i.Interpolate(-1, InterpolationFunctions.Linear));
            Assert.AreEqual(Vector3F.Zero, i.Interpolate(0, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(5, 0, 0), i.Interpolate(5, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(5, 0, 0), i.Interpolate(6, InterpolationFunctions.Linear));
            // Position 1 lies halfway between positions 0 and 2, so the result is halfway from 0
            // to 1, that is 0.5.
            Assert.AreEqual(new Vector3F(5 / 10.0f, 0, 0), i.Interpolate(1, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(1, 0, 0), i.Interpolate(2, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(2, 0, 0), i.Interpolate(3, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(3, 0, 0), i.Interpolate(4, InterpolationFunctions.Linear));
            // Position 4.5 is halfway between 4 and 5, giving 3 + 0.5 * (5 - 3) = 4; the uneven
            // gaps between positions are part of what this checks.
            Assert.AreEqual(new Vector3F(4, 0, 0), i.Interpolate(4.5f, InterpolationFunctions.Linear));
        }
        [Test]
        public void InterpolateOutOfOrder()
        {
            Interpolator<Vector3F> i = new Interpolator<Vector3F>();
            // The last point is added first, so matching results show that lookup does not depend
            // on insertion order.
            i.AddPoint(new Vector3F(5, 0, 0), 5);
            i.AddPoint(Vector3F.Zero, 0);
            i.AddPoint(new Vector3F(1, 0, 0), 2);
            i.AddPoint(new Vector3F(3, 0, 0), 4);

            Assert.AreEqual(Vector3F.Zero, i.Interpolate(-1, InterpolationFunctions.Linear));
            Assert.AreEqual(Vector3F.Zero, i.Interpolate(0, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(5, 0, 0), i.Interpolate(5, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(5, 0, 0), i.Interpolate(6, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(5 / 10.0f, 0, 0), i.Interpolate(1, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(1, 0, 0), i.Interpolate(2, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(2, 0, 0), i.Interpolate(3, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(3, 0, 0), i.Interpolate(4, InterpolationFunctions.Linear));
            Assert.AreEqual(new Vector3F(4, 0, 0), i.Interpolate(4.5f, InterpolationFunctions.Linear));
        }
    }
}
