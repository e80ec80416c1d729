/*
 * Reads vector components and matrix rows by index through pointer arithmetic, with no range
 * check, so callers must pass 0 to 2 for a Vector3 and 0 to 3 for a Matrix.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Utils
{
    public sealed unsafe class JiggleUnsafe
    {
        public static float Get(ref Vector3 vec, int index)
        {
            fixed (Vector3* vecP = &vec)
            {
                return *((float*)vecP + index);
            }
        }

        public static float Get(Vector3 vec, int index)
        {
            float* mem = (float*)&vec;

            return mem[index];
        }

        public static Vector3 Get(Matrix mat, int index)
        {
            float* mp = &mat.M11;
            mp += index;

            // The pointer moves index floats and then index Vector3s, 4 * index floats in all,
            // which is the start of row index: index 1 gives M21, M22, M23.
            return ((Vector3*)mp)[index];
        }

        public static Vector3 Get(ref Matrix mat, int index)
        {
            fixed (float* mp = &mat.M11)
            {
                return ((Vector3*)(mp + index))[index];
            }
        }

        public static void Get(ref Matrix mat, int index, out Vector3 vec)
        {
            fixed (float* mp = &mat.M11)
            {
                vec = ((Vector3*)(mp + index))[index];
            }
        }
    }
}
