/*
 * Shuffles a list in place by swapping each position, from the end down, with a random one at or
 * before it; the seeded and unseeded overloads build a MersenneTwister as the generator.
 */
using System;
using System.Collections.Generic;

namespace Galsavel.Framework.Random
{
	public static class ShuffleExtension
	{
		public static void Shuffle<T>(this IList<T> list, System.Random rng)
		{
			int n = list.Count;
			while (n > 1) 
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		public static void Shuffle<T>(this IList<T> list, int seed)
		{
			Shuffle<T>(list, new MersenneTwister(seed));
		}

		public static void Shuffle<T>(this IList<T> list)
		{
			Shuffle<T>(list, new MersenneTwister());
		}
	}
}
