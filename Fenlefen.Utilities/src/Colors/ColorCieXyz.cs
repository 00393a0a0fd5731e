using System;

using Sharp3D.Math.Core;

namespace Fenlefen.Utilities.Colors
{
	/// <summary>
	/// The CIE 1931 XYZ color space.
	/// </summary>
	[Serializable]
	public struct ColorCieXyz
	{
		private float x;
		private float y;
		private float z;

		/// <summary>
		/// Constructor for <see cref="ColorCieXyz"/> structure.
		/// </summary>
		/// <param name="x">The X value.</param>
		/// <param name="y">The Y value.</param>
		/// <param name="z">The Z value.</param>
		public ColorCieXyz(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Gets or sets the X value of the color.
		/// </summary>
		public float X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		/// <summary>
		/// Gets or sets the Y value of the color.
		/// </summary>
		public float Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		/// <summary>
		/// Gets or sets the Z value of the color.
		/// </summary>
		public float Z
		{
			get
			{
				return z;
			}
			set
			{
				z = value;
			}
		}

		/// <summary>
		/// Returns the color from the CIE XYZ color space as a color from the CIE Lab (CIEL*a*b*) color space.
		/// </summary>
		/// <returns>CIE L*a*b* (CIEL*a*b*) color value.</returns>
		public ColorCieLab ToColorCieLab()
		{
			ColorCieLab lab = new ColorCieLab();
			
			// The reference white point: XYZ values are divided by these before the cube-root
			// step, so X, Y and Z are expected on the same 0..1 scale they use.
			float Xn = 95.047f/100.0f;
			float Yn = 100.000f/100.0f;
			float Zn = 108.883f/100.0f;
			
			float fx = X/Xn;
			float fy = Y/Yn;
			float fz = Z/Zn;
			
			// Above the cutoff the cube root is used; at or below it a linear segment takes over,
			// so the curve stays finite and defined for zero and small values.
			if (fx > 0.008856f)
			{
				fx = (float)Math.Pow(fx, 1.0/3.0);
			}				
			else
			{
				fx = 7.787f * fx + 16.0f/116.0f;
			}
			if (fy > 0.008856f)
			{
				fy = (float)Math.Pow(fy, 1.0/3.0);
			}				
			else
			{
				fy = 7.787f * fy + 16.0f/116.0f;
			}
			if (fz > 0.008856f)
			{
				fz = (float)Math.Pow(fz, 1.0/3.0);
			}				
			else
			{
				fz = 7.787f * fz + 16.0f/116.0f;
			}
			
			// L comes only from Y; a, b are differences of the cube-rooted ratios, so a grey input
			// with fx == fy == fz yields a = b = 0.
			lab.L = 116.0f * fy - 16.0f;
			lab.A = 500.0f * (fx - fy);
			lab.B = 200.0f * (fy - fz);

			return lab;
		}


		/// <summary>
		/// Returns the color from the CIE XYZ color space as a color from the ITU-R BT.709 color space.
		/// </summary>
		/// <returns>ITU-R BT.709 color value.</returns>
		public ColorRgb ToColorRgb()
		{
			ColorRgb rgb = new ColorRgb();

            // Linear XYZ-to-RGB matrix; any negative or over-range channel from out-of-gamut input
            // is clamped rather than reported.
            rgb.Red = Functions.ClampRange( 3.240479f*X - 1.537150f*Y - 0.498535f*Z);
            rgb.Green = Functions.ClampRange(-0.969256f*X + 1.875992f*Y + 0.041556f*Z);
            rgb.Blue = Functions.ClampRange( 0.055648f*X - 0.204043f*Y + 1.057311f*Z);

			return rgb;
		}
	}
}
