// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.SpriteBatch and SpriteFont: sprites are not drawn; each
// DrawString hands its text to the device's text screen (see GraphicsDevice.Present). A font measures text as
// 16 x 32 pixels per character (lines: LineSpacing high).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Begin and End keep no state, so the Draw calls outside a Begin/End pair that XNA rejects
    /// with InvalidOperationException pass silently here. The font, position, color and other
    /// drawing arguments are ignored.
    /// </summary>
    public class SpriteBatch : GraphicsResource
    {
        private readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            device.AddScreenString(text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            device.AddScreenString(text);
        }
    }

    public sealed class SpriteFont
    {
        internal const int CharacterWidth = 16;

        internal SpriteFont()
        {
            LineSpacing = 32;
        }

        public int LineSpacing { get; set; }

        // Width = characters of the longest line x 16; height = lines x LineSpacing.
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            }
            return new Vector2(longest * CharacterWidth, lines.Length * LineSpacing);
        }
    }
}
