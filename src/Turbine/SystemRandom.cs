/*
 * Adapts System.Random to IRandom. Each method calls the wrapped generator directly, so its ranges
 * and exceptions are those of System.Random.
 */
using System;

namespace Turbine
{
	/// <summary>
	/// <see cref="IRandom"/> over <see cref="System.Random"/>.
	/// </summary>
	public class SystemRandom : IRandom
	{
		private readonly Random random;

		public SystemRandom()
		{
			random = new Random();
		}

		/// <summary>
		/// Instances built with equal seeds give the same sequence.
		/// </summary>
		public SystemRandom(int seed)
		{
			random = new Random(seed);
		}

		public int Next()
		{
			return random.Next();
		}

		public int Next(int minValue, int maxValue)
		{
			return random.Next(minValue, maxValue);
		}

		public double NextDouble()
		{
			return random.NextDouble();
		}
	}
}
