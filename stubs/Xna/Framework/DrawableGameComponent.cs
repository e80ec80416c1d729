// Stand-in for XNA 3.1 Microsoft.Xna.Framework.DrawableGameComponent: a component that also loads content and draws.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                GraphicsDeviceManager manager = game.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;
                return manager != null ? manager.GraphicsDevice : null;
            }
        }

        // As in XNA, Initialize loads the component's content.
        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }
}
