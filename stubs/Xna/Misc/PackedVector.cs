// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.PackedVector: the game imports the namespace but uses none of its types.

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    internal static class NamespaceMarker
    {
    }
}
