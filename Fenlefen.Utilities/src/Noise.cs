using System;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// Three-dimensional Perlin gradient noise. The pattern repeats every 256 units on each axis
	/// and is the same in every run.
	/// </summary>
	public static class Noise
	{
		/// <summary>
		/// Permutation of 0..255, stored twice so that sums of two lattice hashes need no wrap.
		/// </summary>
		private static readonly int[] permutation = CreatePermutation();

		/// <summary>
		/// Gets the noise value at a point, in about [-1, 1]. It is 0 at every integer lattice point
		/// and varies smoothly in between.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="z">The z coordinate.</param>
		/// <returns>The noise value.</returns>
		public static float At(float x, float y, float z)
		{
			// Lattice cell, wrapped to the 256-unit period, and the position inside the cell.
			float floorX = (float)Math.Floor(x);
			float floorY = (float)Math.Floor(y);
			float floorZ = (float)Math.Floor(z);
			int cellX = (int)floorX & 255;
			int cellY = (int)floorY & 255;
			int cellZ = (int)floorZ & 255;
			x -= floorX;
			y -= floorY;
			z -= floorZ;

			float u = Fade(x);
			float v = Fade(y);
			float w = Fade(z);

			// Hashes of the eight cell corners.
			int a = permutation[cellX] + cellY;
			int aa = permutation[a] + cellZ;
			int ab = permutation[a + 1] + cellZ;
			int b = permutation[cellX + 1] + cellY;
			int ba = permutation[b] + cellZ;
			int bb = permutation[b + 1] + cellZ;

			return InterpolationFunctions.Linear(
				InterpolationFunctions.Linear(
					InterpolationFunctions.Linear(Gradient(permutation[aa], x, y, z), Gradient(permutation[ba], x - 1, y, z), u),
					InterpolationFunctions.Linear(Gradient(permutation[ab], x, y - 1, z), Gradient(permutation[bb], x - 1, y - 1, z), u), v),
				InterpolationFunctions.Linear(
					InterpolationFunctions.Linear(Gradient(permutation[aa + 1], x, y, z - 1), Gradient(permutation[ba + 1], x - 1, y, z - 1), u),
					InterpolationFunctions.Linear(Gradient(permutation[ab + 1], x, y - 1, z - 1), Gradient(permutation[bb + 1], x - 1, y - 1, z - 1), u), v), w);
		}

		/// <summary>
		/// Shuffles 0..255 with a fixed linear congruential sequence, so the table never changes.
		/// </summary>
		private static int[] CreatePermutation()
		{
			int[] p = new int[512];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}

			uint state = 1;
			for (int i = 255; i > 0; i--)
			{
				state = state * 1664525 + 1013904223;
				int j = (int)((state >> 8) % (uint)(i + 1));
				int temp = p[i];
				p[i] = p[j];
				p[j] = temp;
			}

			for (int i = 0; i < 256; i++)
			{
				p[i + 256] = p[i];
			}
			return p;
		}

		/// <summary>
		/// The curve 6t^5 - 15t^4 + 10t^3, whose first and second derivatives are 0 at 0 and 1.
		/// </summary>
		private static float Fade(float t)
		{
			return t * t * t * (t * (t * 6 - 15) + 10);
		}

		/// <summary>
		/// Dot product of the offset with one of twelve edge directions of a cube, chosen by the
		/// hash (16 cases, four of them repeated).
		/// </summary>
		private static float Gradient(int hash, float x, float y, float z)
		{
			int h = hash & 15;
			float u = h < 8 ? x : y;
			float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
			return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
		}
	}
}
