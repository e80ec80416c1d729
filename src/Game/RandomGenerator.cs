/*
 * A single static pseudo-random source, seeded once with milliseconds since midnight, with helpers
 * for floats, inclusive int ranges and vectors whose components each lie in [0, 1).
 */
using System;
using Microsoft.Xna.Framework;

namespace Game
{
    public static class RandomGenerator
    {
        private static Random random;

        static RandomGenerator()
        {
            DateTime now = DateTime.Now;            
            // The seed is at most 86,399,999, which fits in an int.
            random = new Random(now.Hour * 3600 * 1000 + DateTime.Now.Minute * 60 * 1000 + DateTime.Now.Second * 1000 + DateTime.Now.Millisecond);
        }

        public static float RandomFloat()
        {
            return (float)random.NextDouble();
        }

        public static float RandomFloat(float minInclusive, float maxExclusive)
        {
            // Linearly maps [0, 1) onto [minInclusive, maxExclusive); for example, 2 and 5 give
            // values from 2 up to but not including 5.
            return RandomFloat() * (maxExclusive - minInclusive) + minInclusive;
        }

        public static int RandomInt(int minInclusive, int maxInclusive)
        {
            // Random.Next excludes its upper bound, so the +1 makes maxInclusive reachable.
            return random.Next(minInclusive, maxInclusive + 1);
        }

        public static Vector2 RandomVector2()
        {
            return new Vector2(RandomFloat(), RandomFloat());
        }

        public static Vector3 RandomVector3()
        {
            return new Vector3(RandomFloat(), RandomFloat(), RandomFloat());
        }

        public static Vector4 RandomVector4()
        {
            return new Vector4(RandomFloat(), RandomFloat(), RandomFloat(), RandomFloat());
        }
    }
}
