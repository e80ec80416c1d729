// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input.GamePadState and its parts: a pad's buttons, sticks and
// triggers. Stick directions count as buttons (LeftThumbstickUp etc.) beyond 0.5, as in XNA.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// IsButtonDown never reports the right stick's up or down as pressed, unlike XNA, which also
    /// reports RightThumbstickUp and RightThumbstickDown when that stick is pushed past its
    /// threshold.
    /// </summary>
    public struct GamePadState
    {
        private readonly Buttons buttons;
        private readonly GamePadThumbSticks thumbSticks;
        private readonly GamePadTriggers triggers;
        private readonly bool isConnected;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            Buttons all = 0;
            if (buttons != null)
            {
                foreach (Buttons button in buttons)
                {
                    all |= button;
                }
            }
            this.buttons = all;
            thumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            triggers = new GamePadTriggers(leftTrigger, rightTrigger);
            isConnected = true;
        }

        internal GamePadState(GamePadState state, bool isConnected)
        {
            buttons = state.buttons;
            thumbSticks = state.thumbSticks;
            triggers = state.triggers;
            this.isConnected = isConnected;
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        public GamePadThumbSticks ThumbSticks
        {
            get { return thumbSticks; }
        }

        public GamePadTriggers Triggers
        {
            get { return triggers; }
        }

        // True when every button in the mask is down.
        public bool IsButtonDown(Buttons button)
        {
            Buttons down = buttons;
            Vector2 left = thumbSticks.Left;
            Vector2 right = thumbSticks.Right;
            if (left.Y > 0.5f) down |= Buttons.LeftThumbstickUp;
            if (left.Y < -0.5f) down |= Buttons.LeftThumbstickDown;
            if (left.X < -0.5f) down |= Buttons.LeftThumbstickLeft;
            if (left.X > 0.5f) down |= Buttons.LeftThumbstickRight;
            if (right.X < -0.5f) down |= Buttons.RightThumbstickLeft;
            if (right.X > 0.5f) down |= Buttons.RightThumbstickRight;
            return (down & button) == button;
        }

        public override string ToString()
        {
            return "{Buttons:" + buttons + " Sticks:" + thumbSticks.Left + " " + thumbSticks.Right
                + " Triggers:" + triggers.Left + " " + triggers.Right + " Connected:" + isConnected + "}";
        }
    }

    public struct GamePadThumbSticks
    {
        private readonly Vector2 left;
        private readonly Vector2 right;

        internal GamePadThumbSticks(Vector2 left, Vector2 right)
        {
            this.left = left;
            this.right = right;
        }

        public Vector2 Left
        {
            get { return left; }
        }

        public Vector2 Right
        {
            get { return right; }
        }
    }

    public struct GamePadTriggers
    {
        private readonly float left;
        private readonly float right;

        internal GamePadTriggers(float left, float right)
        {
            this.left = left;
            this.right = right;
        }

        public float Left
        {
            get { return left; }
        }

        public float Right
        {
            get { return right; }
        }
    }

    public struct GamePadCapabilities
    {
        public GamePadType GamePadType
        {
            get { return GamePadType.GamePad; }
        }
    }
}
