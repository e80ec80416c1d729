// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input keyboard and mouse: no key is pressed, the mouse stays at 0,0.

namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return new KeyboardState();
        }

        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return new KeyboardState();
        }
    }

    public struct KeyboardState
    {
        public Keys[] GetPressedKeys()
        {
            return new Keys[0];
        }

        public bool IsKeyDown(Keys key)
        {
            return false;
        }
    }

    // A to Z and D0 to D9 are consecutive (the game relies on it) and named after their characters.
    public enum Keys
    {
        Back = 8,
        Space = 32,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160,
        RightShift = 161,
        OemSemicolon = 186,
        OemPlus = 187,
        OemComma = 188,
        OemMinus = 189,
        OemPeriod = 190,
        OemQuestion = 191,
        OemTilde = 192,
        OemOpenBrackets = 219,
        OemPipe = 220,
        OemCloseBrackets = 221,
        OemQuotes = 222
    }

    public static class Mouse
    {
        public static MouseState GetState()
        {
            return new MouseState();
        }

        public static void SetPosition(int x, int y)
        {
        }
    }

    public struct MouseState
    {
        private int x;
        private int y;

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }
    }
}
