// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GameTime: the frame's elapsed time handed to Update and Draw.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime()
        {
        }

        public TimeSpan ElapsedGameTime { get; set; }
    }
}
