using System;

namespace Fenlefen.Utilities.Colors
{
	/// <summary>
	/// The CIE L*a*b* (CIELAB) color space, relative to the same white point as <see cref="ColorCieXyz.ToColorCieLab"/>.
	/// </summary>
	[Serializable]
	public struct ColorCieLab
	{
		private float l;
		private float a;
		private float b;

		/// <summary>
		/// Gets or sets the lightness L* of the color.
		/// </summary>
		public float L
		{
			get
			{
				return l;
			}
			set
			{
				l = value;
			}
		}

		/// <summary>
		/// Gets or sets the a* (green to red) value of the color.
		/// </summary>
		public float A
		{
			get
			{
				return a;
			}
			set
			{
				a = value;
			}
		}

		/// <summary>
		/// Gets or sets the b* (blue to yellow) value of the color.
		/// </summary>
		public float B
		{
			get
			{
				return b;
			}
			set
			{
				b = value;
			}
		}

		/// <summary>
		/// Returns the color from the CIE L*a*b* color space as a color from the CIE XYZ color space.
		/// This is the inverse of <see cref="ColorCieXyz.ToColorCieLab"/>.
		/// </summary>
		/// <returns>CIE XYZ color value.</returns>
		public ColorCieXyz ToColorCieXyz()
		{
			// The same reference white point as ColorCieXyz.ToColorCieLab.
			float Xn = 95.047f/100.0f;
			float Yn = 100.000f/100.0f;
			float Zn = 108.883f/100.0f;

			float fy = (L + 16.0f) / 116.0f;
			float fx = fy + A / 500.0f;
			float fz = fy - B / 200.0f;

			return new ColorCieXyz(Xn * InverseF(fx), Yn * InverseF(fy), Zn * InverseF(fz));
		}

		/// <summary>
		/// Returns the color from the CIE L*a*b* color space as a color from the ITU-R BT.709 color space.
		/// </summary>
		/// <returns>ITU-R BT.709 color value.</returns>
		public ColorRgb ToColorRgb()
		{
			return ToColorCieXyz().ToColorRgb();
		}

		/// <summary>
		/// Undoes the cube-root step of the L*a*b* conversion, with the linear segment below the
		/// same 0.008856 cutoff.
		/// </summary>
		private static float InverseF(float f)
		{
			float cube = f * f * f;
			if (cube > 0.008856f)
				return cube;
			else
				return (f - 16.0f/116.0f) / 7.787f;
		}
	}
}
