// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GameComponentCollection: the game's components, in order of addition.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<GameComponent>
    {
        internal GameComponentCollection()
        {
        }
    }
}
