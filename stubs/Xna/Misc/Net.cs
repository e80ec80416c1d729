// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Net: the game imports the namespace but uses none of its types.

namespace Microsoft.Xna.Framework.Net
{
    internal static class NamespaceMarker
    {
    }
}
