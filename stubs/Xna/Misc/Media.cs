// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Media: the game imports the namespace but uses none of its types.

namespace Microsoft.Xna.Framework.Media
{
    internal static class NamespaceMarker
    {
    }
}
