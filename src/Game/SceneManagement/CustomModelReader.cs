/*
 * Lets the XNA content pipeline load the game's own Model type. Each read creates a new Model and
 * has it fill itself from the content stream.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Game.SceneManagement
{
    public class CustomModelReader : ContentTypeReader<Game.SceneManagement.Model>
    {
        protected override Game.SceneManagement.Model Read(ContentReader input, Game.SceneManagement.Model existingInstance)
        {
            Game.SceneManagement.Model model = new Game.SceneManagement.Model();
            model.Load(input);
            return model;
        }

        public CustomModelReader()
        {
        }
    }
}
