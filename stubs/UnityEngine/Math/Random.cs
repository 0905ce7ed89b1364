// Stand-in for Unity's UnityEngine.Random: a seeded xorshift128 generator, so runs repeat exactly.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            public uint s0, s1, s2, s3;
        }

        /// <summary>
        /// The generator starts from seed 0 on every run, whereas Unity seeds it differently at
        /// each start-up.
        /// </summary>
        private static State s_State = Seeded(0);

        private static State Seeded(int seed)
        {
            State st;
            unchecked
            {
                st.s0 = (uint)seed;
                st.s1 = st.s0 * 1812433253u + 1u;
                st.s2 = st.s1 * 1812433253u + 1u;
                st.s3 = st.s2 * 1812433253u + 1u;
            }
            return st;
        }

        public static void InitState(int seed) { s_State = Seeded(seed); }

        public static State state { get { return s_State; } set { s_State = value; } }

        private static uint Next()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        // In [0, 1], both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        // Float: min and max included. Int: max excluded (returns min when max <= min).
        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            // Unity returns min only when the two are equal; when max < min it still draws from
            // the range between them.
            if (max <= min) return min;
            return min + (int)(Next() % (uint)(max - min));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }
    }
}
