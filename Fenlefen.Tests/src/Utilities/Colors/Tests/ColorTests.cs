using Sharp3D.Math.Core;
using NUnit.Framework;

namespace Fenlefen.Utilities.Colors.Tests
{
	[TestFixture]
	public class ColorTests
	{
		/// <summary>
		/// Make sure a CIE XYZ color can be converted into CIE LAB coordinates.
		/// </summary>
		[Test]
		public void CieXyzToCieLabAndBack()
		{
			// Components step through 0, 1/8, ..., 1, giving 9^3 = 729 colours including both
			// edges of the unit range.
			for (int x = 0; x < 9; x++)
				for (int y = 0; y < 9; y++)
					for (int z = 0; z < 9; z++)
					{
						ColorCieXyz a = new ColorCieXyz(x / 8.0f, y / 8.0f, z / 8.0f);
						ColorCieLab b = a.ToColorCieLab();
						ColorCieXyz c = b.ToColorCieXyz();
						
						// Make sure each component of the conversion maintains
						// approximate equality.
						Assert.IsTrue(MathFunctions.ApproxEquals(a.X, c.X, 1e-6f), "X " + a.X + ", " + c.X);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Y, c.Y, 1e-6f), "Y " + a.Y + ", " + c.Y);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Z, c.Z, 1e-6f), "Z " + a.Z + ", " + c.Z);
					}
		}
		
		/// <summary>
		/// Make sure an RGB color can be converted into CIE LAB coordinates.
		/// </summary>
		[Test]
		public void RgbToCieLabAndBack()
		{
			for (int x = 0; x < 9; x++)
				for (int y = 0; y < 9; y++)
					for (int z = 0; z < 9; z++)
					{
						ColorRgb a = new ColorRgb(x / 8.0f, y / 8.0f, z / 8.0f);
						ColorCieLab b = a.ToColorCieLab();
						ColorRgb c = b.ToColorRgb();
						
						// Make sure each component of the conversion maintains
						// approximate equality.
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Red, c.Red, 1e-5f), "Red " + a.Red + ", " + c.Red);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Green, c.Green, 1e-5f), "Green " + a.Green + ", " + c.Green);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Blue, c.Blue, 1e-5f), "Blue " + a.Blue + ", " + c.Blue);
					}
			// White is the reference white: full lightness, no colour.
			ColorCieLab white = new ColorRgb(1f, 1f, 1f).ToColorCieLab();
			Assert.AreEqual(100f, white.L, 1e-3f);
			Assert.AreEqual(0f, white.A, 0.1f);
			Assert.AreEqual(0f, white.B, 0.1f);
		}
		
		/// <summary>
		/// Make sure an RGB color can be converted into CIE XYZ coordinates.
		/// </summary>
		[Test]
		public void RgbToCieXyzAndBack()
		{
			for (int x = 0; x < 9; x++)
				for (int y = 0; y < 9; y++)
					for (int z = 0; z < 9; z++)
					{
						ColorRgb a = new ColorRgb(x / 8.0f, y / 8.0f, z / 8.0f);
						ColorCieXyz b = a.ToColorCieXyz();
						ColorRgb c = b.ToColorRgb();
						
						// Make sure each component of the conversion maintains
						// approximate equality.
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Red, c.Red, 1e-5f), "Red " + a.Red + ", " + c.Red);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Green, c.Green, 1e-5f), "Green " + a.Green + ", " + c.Green);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Blue, c.Blue, 1e-5f), "Blue " + a.Blue + ", " + c.Blue);
					}
		}
		
		/// <summary>
		/// Make sure an RGB color can be converted into HSB format.
		/// </summary>
		[Test]
		public void RgbToHsbAndBack()
		{
			for (int x = 0; x < 9; x++)
				for (int y = 0; y < 9; y++)
					for (int z = 0; z < 9; z++)
					{
						ColorRgb a = new ColorRgb(x / 8.0f, y / 8.0f, z / 8.0f);
						ColorHsb b = a.ToColorHsb();
						ColorRgb c = b.ToColorRgb();
						
						// Make sure each component of the conversion maintains
						// approximate equality.
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Red, c.Red, 1e-6f), "Red " + a.Red + ", " + c.Red);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Green, c.Green, 1e-6f), "Green " + a.Green + ", " + c.Green);
						Assert.IsTrue(MathFunctions.ApproxEquals(a.Blue, c.Blue, 1e-6f), "Blue " + a.Blue + ", " + c.Blue);
					}
			// A hue of -360 is red, as 0 is.
			ColorHsb red = new ColorHsb(-360, 1, 1);
			Assert.AreEqual(0f, red.Hue);
			ColorRgb rgb = red.ToColorRgb();
			Assert.AreEqual(new[] { 1f, 0f, 0f }, new[] { rgb.Red, rgb.Green, rgb.Blue });
		}
	}
}
