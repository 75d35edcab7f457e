/*
 * Holds a grid of elevation samples, with rows indexed by y, and samples it bilinearly at
 * fractional positions. The result is the height above the grid's lowest sample, multiplied by a
 * scaling factor.
 */
using System.Linq;
using UnityEngine;

namespace com.drarezo.utilities.geo
{
	public class Elevation
	{
		private const float DEFAULT_ELEVATION_SCALING_FACTOR = 0.0028571428f;

		public Elevation(double[][] ele, float scalingFactor = DEFAULT_ELEVATION_SCALING_FACTOR)
		{
			this.ele = ele;
			this.scalingFactor = scalingFactor;
			terrainSamplesY = ele.Length;
			// Rows of unequal length are cut to the shortest one, and an empty grid or row makes
			// Min throw.
			terrainSamplesX = ele.Min(d => d.Length);
			baseline = (float)ele.Min(d => d.Min());
		}

		public double GetElevationByFraction(float fx, float fy)
		{
			// With 3 columns, fx 0.75 gives gx 1.5, so ix is 1 and dx 0.5, blending columns 1 and
			// 2 equally.
			var gx = (fx * (terrainSamplesX - 1));
			var gy = (fy * (terrainSamplesY - 1));
			var ix = (int)gx;
			var iy = (int)gy;
			var dx = gx - ix;
			var dy = gy - iy;
			float a = (1 - dx) * (1 - dy);
			float b = (1 - dx) * (dy);
			float c = (dx) * (1 - dy);
			float d = (dx) * (dy);
			if (dy >= terrainSamplesY)
			{
				b = 0;
				d = 0;
			}
			if (dx >= terrainSamplesX)
			{
				c = 0;
				d = 0;
			}
			double p1 = ele[iy][ix];
			double p2 = ix >= terrainSamplesX - 1 ? 0 : ele[iy][ix + 1];
			double p3 = iy >= terrainSamplesY - 1 ? 0 : ele[iy + 1][ix];
			double p4 = (ix >= terrainSamplesX - 1 || iy >= terrainSamplesY - 1) ? 0 : ele[iy + 1][ix + 1];
			// Neighbours past the last column or row read as 0, and the blend is divided by the
			// sum of the weights; at fx 1 dx is 0, so that zero neighbour gets no weight.
			return ((a * p1 + c * p2 + b * p3 + d * p4) / (a + b + c + d) - baseline) * scalingFactor;
		}

		private double[][] ele;
		private int terrainSamplesX;
		private int terrainSamplesY;
		private float baseline;
		private float scalingFactor;
	}
}
