/*
 * Lets the content manager load compiled scenes: every read builds a fresh SceneModel and hands
 * the stream to its Load, ignoring any existing instance.
 */
using Game;

namespace Game.SceneManagement
{
    class SceneReader : Microsoft.Xna.Framework.Content.ContentTypeReader<SceneModel>
    {
        protected override SceneModel Read(Microsoft.Xna.Framework.Content.ContentReader reader, SceneModel existingInstance)
        {
            SceneModel model = new SceneModel();
            model.Load(reader);
            return model;
        }
    }
}
