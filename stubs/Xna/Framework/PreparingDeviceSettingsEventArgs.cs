// Stand-in for XNA 3.1 Microsoft.Xna.Framework.PreparingDeviceSettingsEventArgs: lets the game edit device settings.
using System;

namespace Microsoft.Xna.Framework
{
    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        private readonly GraphicsDeviceInformation information;

        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            information = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation
        {
            get { return information; }
        }
    }
}
