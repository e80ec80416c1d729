// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input.GamePad: four connected pads. A pad given a state with the
// stand-in's SetState (tests) reports it from then on. Otherwise, when standard input is a terminal, keys
// drive one pad (chosen with 1-4, first PlayerIndex.One): arrows = D-pad and left stick, Enter = Start,
// Space = A, Backspace = B, Tab = Back, x = X, y = Y, w = right trigger, s = left trigger. A pressed key
// stays down for 0.15 s, so terminal auto-repeat keeps a held key down. While a Guide message box is open the
// keys answer it and do not reach the pad (see GamerServices/Guide.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        private static readonly object padLock = new object();
        private static readonly GamePadState?[] setStates = new GamePadState?[4];
        private static readonly Dictionary<char, TimeSpan> keyTimes = new Dictionary<char, TimeSpan>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly TimeSpan holdTime = TimeSpan.FromSeconds(0.15);
        private static int terminalPad;

        static GamePad()
        {
            bool terminal;
            try
            {
                terminal = !Console.IsInputRedirected;
            }
            catch (Exception)
            {
                terminal = false;
            }
            if (terminal)
            {
                Thread reader = new Thread(ReadKeys);
                reader.IsBackground = true;
                reader.Name = "Terminal pad";
                reader.Start();
            }
        }

        // Stand-in (tests): the pad reports this state (as connected) from now on, until set again.
        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            lock (padLock)
            {
                setStates[(int)playerIndex] = new GamePadState(state, true);
            }
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            lock (padLock)
            {
                GamePadState? set = setStates[(int)playerIndex];
                if (set.HasValue)
                {
                    return set.Value;
                }
                if ((int)playerIndex == terminalPad)
                {
                    return TerminalState();
                }
            }
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f);
        }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode)
        {
            return GetState(playerIndex);
        }

        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            return new GamePadCapabilities();
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return true;
        }

        // Called under padLock.
        private static GamePadState TerminalState()
        {
            TimeSpan now = clock.Elapsed;
            List<Buttons> buttons = new List<Buttons>();
            Vector2 stick = Vector2.Zero;
            float leftTrigger = 0f;
            float rightTrigger = 0f;
            foreach (KeyValuePair<char, TimeSpan> key in keyTimes)
            {
                if (now - key.Value > holdTime)
                {
                    continue;
                }
                switch (key.Key)
                {
                    case '^': buttons.Add(Buttons.DPadUp); stick.Y = 1f; break;
                    case 'v': buttons.Add(Buttons.DPadDown); stick.Y = -1f; break;
                    case '<': buttons.Add(Buttons.DPadLeft); stick.X = -1f; break;
                    case '>': buttons.Add(Buttons.DPadRight); stick.X = 1f; break;
                    case '\r': buttons.Add(Buttons.Start); break;
                    case ' ': buttons.Add(Buttons.A); break;
                    case '\b': buttons.Add(Buttons.B); break;
                    case '\t': buttons.Add(Buttons.Back); break;
                    case 'x': buttons.Add(Buttons.X); break;
                    case 'y': buttons.Add(Buttons.Y); break;
                    case 'w': rightTrigger = 1f; break;
                    case 's': leftTrigger = 1f; break;
                }
            }
            return new GamePadState(stick, Vector2.Zero, leftTrigger, rightTrigger, buttons.ToArray());
        }

        private static void ReadKeys()
        {
            while (true)
            {
                ConsoleKeyInfo info;
                try
                {
                    info = Console.ReadKey(true);
                }
                catch (Exception)
                {
                    return;
                }
                char key;
                switch (info.Key)
                {
                    case ConsoleKey.UpArrow: key = '^'; break;
                    case ConsoleKey.DownArrow: key = 'v'; break;
                    case ConsoleKey.LeftArrow: key = '<'; break;
                    case ConsoleKey.RightArrow: key = '>'; break;
                    case ConsoleKey.Enter: key = '\r'; break;
                    case ConsoleKey.Spacebar: key = ' '; break;
                    case ConsoleKey.Backspace: key = '\b'; break;
                    case ConsoleKey.Tab: key = '\t'; break;
                    default: key = char.ToLowerInvariant(info.KeyChar); break;
                }
                if (Guide.TerminalKey(key))
                {
                    continue;
                }
                lock (padLock)
                {
                    if (key >= '1' && key <= '4')
                    {
                        terminalPad = key - '1';
                        keyTimes.Clear();
                    }
                    else
                    {
                        keyTimes[key] = clock.Elapsed;
                    }
                }
            }
        }
    }
}
