/*
 * An axis-aligned box given by its minimum and maximum corners.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    public class AABox
    {
        public AABox(Vector3 minPos, Vector3 maxPos)
        {
            MinPos = minPos;
            MaxPos = maxPos;
        }

        public Vector3 MinPos { get; set; }
        public Vector3 MaxPos { get; set; }
    }
}
