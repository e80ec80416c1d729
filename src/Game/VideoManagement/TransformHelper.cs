/*
 * Converts a 2D point from normalized device coordinates, -1 to 1 on each axis, to pixel
 * coordinates in a viewport of the given size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game.VideoManagement
{
    /// <summary>
    /// A class of Vector2 implementation of XNA's Viewport.Project on 2D space
    /// using a device and viewport.
    /// </summary>
    static class TransformHelper
    {
        public static Vector2 DeviceToScreen(Vector2 device, float viewportWidth, float viewportHeight)
        {
            // Each axis maps -1 to 0 and 1 to the full size; e.g. (0,0) in an 800 by 600 viewport
            // gives (400,300). Y is not flipped.
            return new Vector2(
                ((device.X + 1.0f) * 0.5f) * viewportWidth, ((device.Y + 1.0f) * 0.5f) * viewportHeight
            );
        }
    }
}
