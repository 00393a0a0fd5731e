/*
 * Holds a light's position and RGB color, and converts the color to and from System.Drawing
 * colors. The position can be replaced whole or edited one coordinate at a time through X, Y and
 * Z, which all write into the same stored vector.
 */
using System.Xml.Serialization;

using Sharp3D.Math.Core;
using System.Drawing;
using Fenlefen.Utilities.Colors;

namespace Fenlefen.Utilities
{
	public class Light
	{
		Vector3F position;
		ColorRgb color;

		public Light() : this(new Vector3F(), new ColorRgb()) { }

        public Light(float x, float y, float z, float r, float g, float b) :
            this(new Vector3F(x, y, z), new ColorRgb(r, g, b)) { }

        public Light(Vector3F position, ColorRgb color)
        {
            this.position = position;
            this.color = color;
        }

        public ColorRgb Color
        {
            get { return color; }
            set { color = value; }
        }

        public Vector3F Position
        {
            get { return position; }
            set
            {
                // Goes through the coordinate setters, so the stored vector is updated component
                // by component.
                X = value.X;
                Y = value.Y;
                Z = value.Z;
            }
        }

        public float X
        {
            get { return position.X; }
            set { position.X = value; }
        }

        public float Y
        {
            get { return position.Y; }
            set { position.Y = value; }
        }

        public float Z
        {
            get { return position.Z; }
            set { position.Z = value; }
        }

        public Color GenerateColor()
        {
            // Scales each channel from 0..1 to 0..255 and truncates, so 0.5 gives 127. FromArgb
            // rejects values outside 0..255, so each channel must stay within 0..1. Alpha is set
            // to opaque.
            return System.Drawing.Color.FromArgb((int)(color.Red * 255), (int)(color.Green * 255), (int)(color.Blue * 255)); 
        }

        public void SetColor(float r, float g, float b)
        {
            color.Red = r;
            color.Green = g;
            color.Blue = b;
        }

        public void SetColor(Color color)
        {
            // Alpha is dropped, and R = 51 becomes 0.2.
            this.color.Red   = color.R/255.0f;
            this.color.Green = color.G/255.0f;
            this.color.Blue  = color.B/255.0f;
        }
	}
}
