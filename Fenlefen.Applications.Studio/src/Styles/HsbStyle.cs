/*
 * Renders the reference image as one of its HSB channels with OpenGL. The config control chooses
 * hue or saturation, and brightness is drawn when neither is selected. DrawStyle reads each
 * pixel's RGB colour from refImg, converts it to HSB and writes the chosen channel into a byte
 * buffer. That buffer goes straight to glDrawPixels. Each buffer is allocated on first use and
 * reused on later frames, and the saturation and brightness modes share one buffer.
 */
#region Using directives

using System.Windows.Forms;

using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Fenlefen.Meshes.Generic;
using Tao.OpenGl;

#endregion

namespace Fenlefen.Applications.Studio.Styles
{
	class HsbStyle : ArtisticStyle
	{
        #region Public constructors

        public HsbStyle()
        {
            configControl = new HsbConfigControl();
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Per-pixel RGB bytes for hue mode, indexed [y, x, channel] so that each image row lies
        /// contiguously in memory, in the order glDrawPixels reads it.
        /// </summary>
        byte[,,] color;
        /// <summary>
        /// Per-pixel grey bytes indexed [y, x], shared by the saturation and brightness modes.
        /// </summary>
        byte[,] luminance;

        HsbConfigControl configControl;

        #endregion

        #region ArtisticStyle Implementation

        public override Control ConfigControl
        {
			get
			{
				return configControl;
			}
		}

        public override bool NeedsColor
		{
			get { return true; }
		}

        protected override void DrawStyle()
        {
            if (configControl.ShowHue)
            {
                if (color == null)
                {
                    color = new byte[height, width, 3];
                }

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        ColorHsb hsb = refImg.GetColorRgb(x, y).ToColorHsb();
                        // Forcing brightness and saturation to 1 keeps only the hue, so every
                        // pixel becomes the fully saturated, full-brightness colour of its hue.
                        hsb.Brightness = 1;
                        hsb.Saturation = 1;
                        ColorRgb rgb = hsb.ToColorRgb();
                        color[y, x, 0] = rgb.RedAsByte;
                        color[y, x, 1] = rgb.GreenAsByte;
                        color[y, x, 2] = rgb.BlueAsByte;
                    }
                }
                Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
            }
            else if (configControl.ShowSaturation)
            {
                if (luminance == null)
                {
                    luminance = new byte[height, width];
                }

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        ColorHsb hsb = refImg.GetColorRgb(x, y).ToColorHsb();
                        // Saturation is scaled to a byte. For example, 0.5 * 255 = 127.5, which
                        // the cast truncates to 127.
                        luminance[y, x] = (byte)( hsb.Saturation * 255 );
                    }
                }
                Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, luminance);
            }
            else
            {
                if (luminance == null)
                {
                    luminance = new byte[height, width];
                }

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        ColorHsb hsb = refImg.GetColorRgb(x, y).ToColorHsb();
                        luminance[y, x] = (byte)( hsb.Brightness * 255 );
                    }
                }
                Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, luminance);
            }
        }
		#endregion
	}
}
