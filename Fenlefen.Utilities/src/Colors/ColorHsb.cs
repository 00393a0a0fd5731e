using System;
using System.Xml.Serialization;

namespace Fenlefen.Utilities.Colors
{
	/// <summary>
	/// <para>ColorHsb holds an HSB color with values between 0 and 360 for the Hue and between 0 and 1 for the Saturation and Brightness.</para>
	/// <para>This is a convenience class to help convert colors to and from different color representations (RGB, HSB, etc.).</para>
	/// </summary>
	[Serializable]
	public struct ColorHsb
	{
		private float hue, saturation, brightness;

		/// <summary>
		/// Creates a new HSB color.
		/// </summary>
		/// <param name="hue">Hue value.</param>
		/// <param name="saturation">Saturation value.</param>
		/// <param name="brightness">Brightness value.</param>
		public ColorHsb(float hue, float saturation, float brightness) : this()
		{
			Hue = hue;
			Saturation = saturation;
			Brightness = brightness;
		}

		/// <summary>
		/// Gets or sets the brightness value in the range [0,1].
		/// </summary>
		public float Brightness
		{
			get
			{
				return brightness;
			}
			set
			{
				brightness = Functions.ClampRange(value);
			}
		}

		/// <summary>
		/// Gets or sets the hue value in the range [0,360].
		/// </summary>
		public float Hue
		{
			get
			{
				return hue;
			}
			set
			{
				// Wraps into [0,360). For example, 370 becomes 10 and -30 becomes 330; -360 gives 0.
				hue = value;

				// Wrap angle.
				if (hue >= 360.0F)
					hue = hue % 360;
				else if (hue < 0)
					hue = (360 + hue % 360) % 360;
			}
		}

		/// <summary>
		/// Gets or sets the saturation value in the range [0,1].
		/// </summary>
		public float Saturation
		{
			get
			{
				return saturation;
			}
			set
			{
				saturation = Functions.ClampRange(value);
			}
		}

		/// <summary>
		/// Converts this color to an RGB color.
		/// </summary>
		/// <returns>A <c>ColorRgb</c> object.</returns>
		public ColorRgb ToColorRgb()
		{
			// Grayscale.
			if (saturation == 0)
			{
				return new ColorRgb(brightness, brightness, brightness);
			}

			// Hue is specified as degrees in the range 0 - 360.
			// Convert degrees to a determine sextant (potential values 0 - 5).
			int sextant = (int) (hue / 60) % 6;

			// Factorial part of h.
			float f = (hue / 60) - sextant;

			// Components.
			float p = brightness * (1 - saturation);
			float q = brightness * (1 - f * saturation);
			float t = brightness * (1 - (1 - f) * saturation);

			switch (sextant)
			{
				case 0:
					return new ColorRgb(brightness, t, p);

				case 1:
					return new ColorRgb(q, brightness, p);

				case 2:
					return new ColorRgb(p, brightness, t);

				case 3:
					return new ColorRgb(p, q, brightness);

				case 4:
					return new ColorRgb(t, p, brightness);
			}

			// 5th sextant.
			return new ColorRgb(brightness, p, q);
		}
	}
}
