// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GameComponent: a part of the game initialized and updated by it.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameComponent : IDisposable
    {
        internal readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
