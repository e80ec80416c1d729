// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Point: a pair of ints.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "{X:" + X + " Y:" + Y + "}";
        }
    }
}
