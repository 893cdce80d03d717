// Stand-in for Unity's math types: UnityEngine.Random, drawing from one System.Random.
namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random generator = new System.Random();

		// A float in [0, 1], both ends included.
		public static float value => generator.Next(0x1000001) / (float)0x1000000;
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
		public static int Range(int minInclusive, int maxExclusive) =>
			minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive) : maxExclusive < minInclusive ? generator.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
	}
}
