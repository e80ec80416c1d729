/*
 * Tracks one player's keyboard across frames and turns key presses into typed text. Update moves
 * the current snapshot into previous_state and reads a new one, so IsJustPressed, and
 * HandleKeyboardInput through it, report a key only on its first frame down. HandleKeyboardInput
 * filters keys with IsSpecialKey, maps the rest with KeyToChar and edits the caller's string in
 * place. Call Update once per frame before any query.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.InputManagement
{
    public class Keyboard
    {
        private PlayerIndex index;

        public KeyboardState state;
        /// <summary>
        /// Snapshot from the previous Update, compared with state to find keys that went down this
        /// frame.
        /// </summary>
        public KeyboardState previous_state;

        public Keyboard(PlayerIndex i_index)
        {
            index = i_index;
        }

        public bool IsPressed(Keys i_key)
        {
            return state.IsKeyDown(i_key);
        }

        /// <summary>
        /// Returns false only for keys HandleKeyboardInput may type: letters A to Z, digits D0 to
        /// D9 and the punctuation listed below. Every other key, Back included, counts as special.
        /// The range checks rely on A to Z and D0 to D9 being consecutive in Keys.
        /// </summary>
        public bool IsSpecialKey(Keys key)
        {
            int keyValue = (int)key;

            if (keyValue >= (int)Keys.A && keyValue <= (int)Keys.Z)
                return false;

            if (keyValue >= (int)Keys.D0 && keyValue <= (int)Keys.D9)
                return false;

            switch (key)
            {
                case Keys.Space:
                case Keys.OemTilde:
                case Keys.OemMinus:
                case Keys.OemPipe:
                case Keys.OemOpenBrackets:
                case Keys.OemCloseBrackets:
                case Keys.OemSemicolon:
                case Keys.OemQuotes:
                case Keys.OemComma:
                case Keys.OemPeriod:
                case Keys.OemQuestion:
                case Keys.OemPlus:
                    return false;
            }

            return true;
        }

        public char KeyToChar(Keys key, bool shiftPressed)
        {
            // Space and any key not matched below keep this default, so Space yields ' '.
            char character = ' ';

            int keyValue = (int)key;

            if (keyValue >= (int)Keys.A && keyValue <= (int)Keys.Z)
            {
                if (shiftPressed)
                {
                    // Keys.ToString gives the letter's name, so Keys.Q yields 'Q' when shifted and
                    // 'q' otherwise.
                    character = key.ToString()[0];
                }
                else
                {
                    character = key.ToString().ToLower()[0];
                }
            }

            if (keyValue >= (int)Keys.D0 && keyValue <= (int)Keys.D9)
            {
                if (shiftPressed)
                {
                    switch (key)
                    {
                        case Keys.D1: character = '!'; break;
                        case Keys.D2: character = '@'; break;
                        case Keys.D3: character = '#'; break;
                        case Keys.D4: character = '$'; break;
                        case Keys.D5: character = '%'; break;
                        case Keys.D6: character = '^'; break;
                        case Keys.D7: character = '&'; break;
                        case Keys.D8: character = '*'; break;
                        case Keys.D9: character = '('; break;
                        case Keys.D0: character = ')'; break;
                    }
                }
                else
                {
                    // The offset from D0 gives the digit, e.g. D7 is seven past D0 and yields '7'.
                    character = (char)('0' + (keyValue - (int)Keys.D0));
                }
            }

            switch (key)
            {
                case Keys.OemTilde:
                    character = shiftPressed ? '~' : '`';
                    break;
                case Keys.OemMinus:
                    character = shiftPressed ? '_' : '-';
                    break;
                case Keys.OemPipe:
                    character = shiftPressed ? '|' : '\\';
                    break;
                case Keys.OemOpenBrackets:
                    character = shiftPressed ? '{' : '[';
                    break;
                case Keys.OemCloseBrackets:
                    character = shiftPressed ? '}' : ']';
                    break;
                case Keys.OemSemicolon:
                    character = shiftPressed ? ':' : ';';
                    break;
                case Keys.OemQuotes:
                    character = shiftPressed ? '"' : '\'';
                    break;
                case Keys.OemComma:
                    character = shiftPressed ? '<' : ',';
                    break;
                case Keys.OemPeriod:
                    character = shiftPressed ? '>' : '.';
                    break;
                case Keys.OemQuestion:
                    character = shiftPressed ? '?' : '/';
                    break;
                case Keys.OemPlus:
                    character = shiftPressed ? '+' : '=';
                    break;
            }

            return character;
        }

        public void HandleKeyboardInput(ref string inputText)
        {
            // Shift is read once from the current snapshot and applies to every key appended in
            // this call.
            bool isShiftPressed = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);

            foreach (Keys key in state.GetPressedKeys())
            {
                if (IsJustPressed(key))
                {
                    // Text is capped at 32 characters; at the cap a typable key falls through to
                    // the Back check and is ignored.
                    if (!IsSpecialKey(key) && inputText.Length < 32)
                    {
                        inputText += KeyToChar(key, isShiftPressed);
                    }
                    else if (key == Keys.Back && inputText.Length > 0)
                    {
                        // Back is special, so it reaches this branch and removes the last
                        // character; on empty text it does nothing.
                        inputText = inputText.Substring(0, inputText.Length - 1);
                    }
                }
            }
        }

        public bool IsJustPressed(Keys key)
        {
            // True only on the first frame a key is down; holding it gives false afterwards, so
            // there is no auto-repeat.
            return state.IsKeyDown(key) && !previous_state.IsKeyDown(key);
        }

        public void Update()
        {
            // Must come before the new read, otherwise previous_state would equal state and
            // IsJustPressed would never fire.
            previous_state = state;
            if (index == PlayerIndex.One)
            {
                state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            }
            else
            {
                state = Microsoft.Xna.Framework.Input.Keyboard.GetState(index);
            }
        }
    }
}
