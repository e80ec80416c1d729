/*
 * Base of the narrow-phase tests. Each test handles one pair of primitive types (Type0, Type1, as
 * PrimitiveType values) and reports its contacts to a CollisionFunctor. The static pool hands out
 * reusable contact buffers so a test need not allocate per call.
 */
using System.Collections.Generic;

namespace JigLibX.Collision
{
    public abstract class DetectFunctor
    {
        private const int PoolBufferSize = 64;
        private static Stack<SmallCollPointInfo[]> freeBuffers = new Stack<SmallCollPointInfo[]>();

        private string name;
        private int type0, type1;

        public DetectFunctor(string name, int type0, int type1)
        {
            this.name = name;
            this.type0 = type0;
            this.type1 = type1;
        }

        public string Name { get { return name; } }
        public int Type0 { get { return type0; } }
        public int Type1 { get { return type1; } }

        public abstract void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor);

        /// <summary>
        /// A contact buffer from the pool (64 entries); give it back with FreeStackAlloc.
        /// </summary>
        public static SmallCollPointInfo[] SCPIStackAlloc()
        {
            return freeBuffers.Count > 0 ? freeBuffers.Pop() : new SmallCollPointInfo[PoolBufferSize];
        }

        public static void FreeStackAlloc(SmallCollPointInfo[] buffer)
        {
            freeBuffers.Push(buffer);
        }
    }
}
