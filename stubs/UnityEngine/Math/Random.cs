// Stand-in for UnityEngine.Random (Unity engine): random numbers from one seedable System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>Restarts the sequence from the seed.</summary>
        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>Random float in 0..1, both ends included.</summary>
        public static float value => (float)(_random.Next() / (double)(int.MaxValue - 1));

        /// <summary>Random float between min and max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>Random int from min up to but not including max (min when they are equal).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)_random.NextInt64(minInclusive, maxExclusive);
            }
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            // Reversed bounds: a value in (max, min].
            return (int)(minInclusive - _random.NextInt64(0, (long)minInclusive - maxExclusive));
        }

        /// <summary>Uniform random point inside the circle of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _random.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        /// <summary>Uniform random point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    float x = (float)(_random.NextDouble() * 2.0 - 1.0);
                    float y = (float)(_random.NextDouble() * 2.0 - 1.0);
                    float z = (float)(_random.NextDouble() * 2.0 - 1.0);
                    if (x * x + y * y + z * z <= 1f)
                    {
                        return new Vector3(x, y, z);
                    }
                }
            }
        }
    }
}
