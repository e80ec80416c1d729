// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GraphicsDeviceInformation: the settings a device is created with.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }
}
