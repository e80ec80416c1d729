// Stand-in for XNA 3.1 Microsoft.Xna.Framework.ContainmentType: result of the bounding-volume tests.

namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }
}
