using System;
using UnityEngine;

namespace com.drarezo.utilities.math
{
	/// <summary>
	/// a five point distribution based on a uniformly distributed random number generator
	/// a first random value between 0.0 and 1.0 is used to interpolate
	/// 2 points away from the average value;
	/// a second random value between 0.0 and 1.0 is then used
	/// to pick a value between the two previously mentioned points
	/// </summary>
	public class FivePointDistribution
	{
		private const float THRESHOLD = 0.5f;
		private Func<float> randomizer;

		public FivePointDistribution()
		{
			randomizer = () => UnityEngine.Random.value;
		}
		public FivePointDistribution(Func<float> randomizer)
		{
			this.randomizer = randomizer;
		}

		/// <summary>
		/// ranges are as follows
		/// mx more top
		/// mxa average top
		/// a average mid
		/// mia average bottom
		/// mi more bottom
		/// </summary>
		public float GetValue(float mx, float mxa, float a, float mia, float mi)
		{
			float f = randomizer();

			float x0, x1;

			// The upper half of f widens the pair toward mx and mi after rescaling to 0..1 (f =
			// 0.75 gives 0.5); the lower half moves only toward mxa and mia, by at most half the
			// way (f = 0.5).
			if (f > THRESHOLD)
			{
				f = (f - THRESHOLD) / THRESHOLD;
				x0 = (1 - f) * a + f * mx;
				x1 = (1 - f) * a + f * mi;
			}
			else
			{
				x0 = (1 - f) * a + f * mxa;
				x1 = (1 - f) * a + f * mia;
			}

			// Uniform value between x1 and x0.
			float d = randomizer() * (x0 - x1) + x1;

			return d;
		}
	}
}
