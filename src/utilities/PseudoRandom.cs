/*
 * Multiplicative congruential generator modulo 2^31−1: each step multiplies the state by 16807.
 */
using System.Collections.Generic;

namespace com.drarezo.utilities
{
	public class PseudoRandom
	{
		private long _seed;

		public PseudoRandom(long seed) {
			// Folds the seed into 1..2^31−2, because a zero state would stay zero.
			_seed = seed % 2147483647;
			if (_seed <= 0)
				_seed += 2147483646;
		}

		public long next() {
			return _seed = _seed * 16807 % 2147483647;
		}

		public float nextFloat() {
			return (next() - 1) / 2147483646f;
		}

		public IEnumerator<float> asFloatStream() {
			while (true)
				yield return nextFloat();
		}
	}
}
