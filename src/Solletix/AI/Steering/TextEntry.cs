using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Solletix.AI.Steering
{
	/// <summary>
	/// Entry for text being added to a CRenderText object.
	/// </summary>
	public struct TextEntry
	{
        /// <summary>
        /// Color of text
        /// </summary>
		public Color Color;

        /// <summary>
        /// Position of text entry
        /// </summary>
		public Vector2 Position;

        /// <summary>
        /// Text of entry
        /// </summary>
		public string Text;
	}
}
