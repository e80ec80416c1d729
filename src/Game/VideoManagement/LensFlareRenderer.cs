/*
 * Draws the sun's lens flare over the current render target with the shared SpriteBatch. The
 * caller sets View, Projection and LightDirection (pointing toward the light) before each Draw.
 * Draw projects the direction as a point at infinity; when that point is on screen it draws a
 * glow there and a row of flare sprites along the line from it through the screen centre, added
 * onto the image. Nothing tests whether scene geometry hides the sun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.VideoManagement
{
    public class LensFlareRenderer
    {
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 LightDirection { get; set; }

        Texture2D glowSprite;
        Texture2D[] flareSprites;

        /// <summary>
        /// Place of each flare on the line from the light (0) through the screen centre (1), its
        /// size relative to the sprite and its tint; flareSprite picks one of flareSprites.
        /// </summary>
        float[] flarePositions = new float[] { 0.5f, 0.8f, 1.3f, 1.6f, 2.0f };
        float[] flareScales = new float[] { 0.6f, 0.3f, 0.5f, 0.25f, 0.8f };
        Color[] flareColors = new Color[]
        {
            new Color(50, 25, 50),
            new Color(100, 255, 200),
            new Color(50, 100, 25),
            new Color(50, 100, 200),
            new Color(25, 50, 100),
        };
        int[] flareSprite = new int[] { 0, 1, 2, 1, 0 };

        public LensFlareRenderer()
        {
        }

        public void Initialize()
        {
            glowSprite = Globals.contentManager.Load<Texture2D>("textures/lensflare_glow");
            flareSprites = new Texture2D[]
            {
                Globals.contentManager.Load<Texture2D>("textures/lensflare_flare1"),
                Globals.contentManager.Load<Texture2D>("textures/lensflare_flare2"),
                Globals.contentManager.Load<Texture2D>("textures/lensflare_flare3"),
            };
        }

        public void Draw()
        {
            // A w of zero drops the view translation, so the light sits at infinity in its
            // direction. A non-positive clip w means it is behind the camera.
            Vector4 projected = Vector4.Transform(new Vector4(LightDirection, 0.0f), View * Projection);
            if (projected.W <= 0.0f)
                return;

            float x = projected.X / projected.W;
            float y = projected.Y / projected.W;
            if (x < -1.0f || x > 1.0f || y < -1.0f || y > 1.0f)
                return;

            Viewport viewport = Globals.graphicsDevice.Viewport;
            Vector2 screenCenter = new Vector2(viewport.Width, viewport.Height) * 0.5f;
            Vector2 lightPosition = new Vector2((x + 1.0f) * screenCenter.X, (1.0f - y) * screenCenter.Y);
            Vector2 flareAxis = screenCenter - lightPosition;

            Globals.spriteBatch.Begin(SpriteBlendMode.Additive);

            Vector2 glowOrigin = new Vector2(glowSprite.Width, glowSprite.Height) * 0.5f;
            Globals.spriteBatch.Draw(glowSprite, lightPosition, null, Color.White, 0.0f,
                glowOrigin, 1.0f, SpriteEffects.None, 0.0f);

            for (int i = 0; i < flarePositions.Length; i++)
            {
                Texture2D sprite = flareSprites[flareSprite[i]];
                Vector2 origin = new Vector2(sprite.Width, sprite.Height) * 0.5f;
                Vector2 position = lightPosition + flareAxis * flarePositions[i];

                Globals.spriteBatch.Draw(sprite, position, null, flareColors[i], 0.0f,
                    origin, flareScales[i], SpriteEffects.None, 0.0f);
            }

            Globals.spriteBatch.End();
        }
    }
}
