using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Fenlefen.Utilities.Colors
{
	/// <summary>
	/// <para>ColorRgb holds an RGB color with values between 0 and 1.</para>
	/// <para>This is a convenience class to help convert colors to and from different color representations (RGB, HSB, etc.).</para>
	/// </summary>
	[Serializable]
	public struct ColorRgb
	{
		/// <summary>
		/// Components are kept in [0,1]. The float setters clamp and the byte setters divide by
		/// 255.
		/// </summary>
		private float red, green, blue;

		/// <summary>
		/// Creates a new RGB color.
		/// </summary>
		/// <param name="red">Red value.</param>
		/// <param name="green">Green value.</param>
		/// <param name="blue">Blue value.</param>
		public ColorRgb(float red, float green, float blue) : this()
		{
			// Goes through the setters, so out-of-range inputs are clamped. For example, 1.5
			// becomes 1 and -0.2 becomes 0.
			Red = red;
			Green = green;
			Blue = blue;
		}

		/// <summary>
		/// Creates a new RGB color.
		/// </summary>
		/// <param name="red">Red value.</param>
		/// <param name="green">Green value.</param>
		/// <param name="blue">Blue value.</param>
		public ColorRgb(byte red, byte green, byte blue) : this()
		{
			RedAsByte = red;
			GreenAsByte = green;
			BlueAsByte = blue;
		}

		/// <summary>
		/// Gets or sets the blue value in the range [0,1].
		/// </summary>
		public float Blue
		{
			get { return blue; }
			set { blue = Functions.ClampRange(value); }
		}

		/// <summary>
		/// Gets or sets the blue value in the range [0,255].
		/// </summary>
		[XmlIgnore]
		public byte BlueAsByte
		{
			// Truncates instead of rounding, so 0.999 gives 254, and a round trip through the
			// float form can lose one step.
			get { return (byte) (blue * 255); }
			// Byte input always maps into [0,1], so no clamp is needed.
			set { blue = value / 255.0F; }
		}

		/// <summary>
		/// Gets or sets the green value in the range [0,1].
		/// </summary>
		public float Green
		{
			get { return green; }
			set { green = Functions.ClampRange(value); }
		}

		/// <summary>
		/// Gets or sets the green value in the range [0,255].
		/// </summary>
		[XmlIgnore]
		public byte GreenAsByte
		{
			get { return (byte) (green * 255); }
			set { green = value / 255.0F; }
		}

		/// <summary>
		/// Gets or sets the red value in the range [0,1].
		/// </summary>
		public float Red
		{
			get { return red; }
			set { red = Functions.ClampRange(value); }
		}

		/// <summary>
		/// Gets or sets the red value in the range [0,255].
		/// </summary>
		[XmlIgnore]
		public byte RedAsByte
		{
			get { return (byte) (red * 255); }
			set { red = value / 255.0F; }
		}

		/// <summary>
		/// Converts this color to a standard library compatible color.
		/// </summary>
		/// <returns>A .NET <c>Color</c> object.</returns>
		public Color ToColor()
		{
			return Color.FromArgb(RedAsByte, GreenAsByte, BlueAsByte);
		}

		/// <summary>
		/// Converts this RGB color to CIE L*a*b* color space.
		/// </summary>
		/// <returns>CieLab color.</returns>
		public ColorCieLab ToColorCieLab()
		{
			return ToColorCieXyz().ToColorCieLab();
		}

		/// <summary>
		/// Converts this RGB color to CIE XYZ color space.<para>Assume D65 white point.</para>
		/// </summary>
		/// <returns>CieXyz color.</returns>
		public ColorCieXyz ToColorCieXyz()
		{
			ColorCieXyz result = new ColorCieXyz();
			// Linear RGB to XYZ matrix for the D65 white point. White (1,1,1) gives about (0.9505,
			// 1.0, 1.0888). No gamma is removed first.
			result.X = (0.412453F * red) + (0.357580F * green) + (0.180423F * blue);
			result.Y = (0.212671F * red) + (0.715160F * green) + (0.072169F * blue);
			result.Z = (0.019334F * red) + (0.119193F * green) + (0.950227F * blue);

			return result;
		}

		/// <summary>
		/// Converts this color to an HSB color.
		/// </summary>
		/// <returns>A <c>ColorHsb</c> object.</returns>
		public ColorHsb ToColorHsb()
		{
			ColorHsb hsb = new ColorHsb();
			float max = Math.Max(Math.Max(red, green), blue);
			float min = Math.Min(Math.Min(red, green), blue);

			// Black
			if (max == 0.0F)
				return hsb;

			// Grayscale
			if (max == min)
			{
				hsb.Brightness = max;
				hsb.Saturation = 0;
				return hsb;
			}

			float delta = max - min;
			hsb.Brightness = max;
			hsb.Saturation = delta / max;

			// Hue formulas for each dominant channel. A negative result, such as red dominant with
			// blue above green, is wrapped into [0,360) by the Hue setter.
			if (max == red)
				hsb.Hue = 60 * (green - blue) / (max - min);
			else if (max == green)
				hsb.Hue = 120 + 60 * (blue - red) / (max - min);
			else
				hsb.Hue = 240 + 60 * (red - green) / (max - min);

			return hsb;
		}

		/// <summary>
		/// Creates an RGB color from a native .NET <c>Color</c> object.
		/// </summary>
		/// <param name="color">RGB formatted color object.</param>
		/// <returns>An RGB formatted color object.</returns>
		public static ColorRgb FromColor(Color color)
		{
			return new ColorRgb(color.R, color.G, color.B);
		}
	}
}
