// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices.Guide: the system overlay. The game runs as a trial
// (unpaid) unless test code sets SimulateTrialMode to false; the marketplace grants nothing. A message box
// prints "[title] text" with its buttons (the focused one in brackets) and stays open, IsVisible true, until
// it is answered: by the terminal pad's keys (Up/Down move the focus, Space chooses, Backspace closes it with
// no button; see Input/GamePad.cs) or by the stand-in's AnswerMessageBox (tests). The storage device selector
// completes at once with a storage device (a folder, see Storage/StorageDevice.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Error = 2
    }

    public static class Guide
    {
        private static volatile bool simulateTrialMode = true;
        private static readonly object boxLock = new object();
        private static volatile GuideResult openBox;
        private static volatile string lastMessageBox;

        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        public static bool IsTrialMode
        {
            get { return simulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return openBox != null; }
        }

        // Stand-in (tests): "title: text" of the last message box shown.
        public static string LastMessageBox
        {
            get { return lastMessageBox; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Marketplace] Player " + player + ": nothing can be bought here; the game stays as it is.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            GuideResult box = new GuideResult(state, callback);
            box.Title = title;
            box.Buttons = new List<string>(buttons);
            box.Focus = focusButton;
            lock (boxLock)
            {
                if (openBox != null)
                {
                    throw new InvalidOperationException("A message box is already open.");
                }
                lastMessageBox = title + ": " + text;
                openBox = box;
            }
            Console.WriteLine("[" + title + "] " + text + "   " + box.ButtonLine());
            return box;
        }

        // The chosen button, or null when the box was closed with none.
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((GuideResult)result).Button;
        }

        // Stand-in (tests): answers the open message box with this button (null: closed with none).
        public static void AnswerMessageBox(int? button)
        {
            if (!Close(openBox, button))
            {
                throw new InvalidOperationException("No message box is open.");
            }
        }

        // The terminal pad hands each key here first; while a box is open the key answers it and is used up.
        internal static bool TerminalKey(char key)
        {
            GuideResult box = openBox;
            if (box == null)
            {
                return false;
            }
            if (key == ' ')
            {
                Close(box, box.Focus);
            }
            else if (key == '\b')
            {
                Close(box, null);
            }
            else if (key == '^' || key == 'v')
            {
                box.Focus = (box.Focus + (key == 'v' ? 1 : box.Buttons.Count - 1)) % box.Buttons.Count;
                Console.WriteLine("[" + box.Title + "] " + box.ButtonLine());
            }
            return true;
        }

        // Closes the box with the answer unless it is no longer the open one.
        private static bool Close(GuideResult box, int? button)
        {
            lock (boxLock)
            {
                if (box == null || box != openBox)
                {
                    return false;
                }
                openBox = null;
            }
            box.Button = button;
            box.Complete();
            return true;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(state, callback);
            result.Device = new StorageDevice();
            result.Complete();
            return result;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            GuideResult selected = result as GuideResult;
            return selected != null ? selected.Device : null;
        }

        // A storage selection, complete at once, or a message box, complete once answered.
        private sealed class GuideResult : IAsyncResult
        {
            private readonly object state;
            private readonly AsyncCallback callback;
            private volatile bool isCompleted;
            private ManualResetEvent waitHandle;
            internal StorageDevice Device;
            internal string Title;
            internal List<string> Buttons;
            internal int Focus;
            internal int? Button;

            internal GuideResult(object state, AsyncCallback callback)
            {
                this.state = state;
                this.callback = callback;
            }

            // The buttons in a row, the focused one in brackets.
            internal string ButtonLine()
            {
                List<string> names = new List<string>();
                for (int i = 0; i < Buttons.Count; i++)
                {
                    names.Add(i == Focus ? "[" + Buttons[i] + "]" : Buttons[i]);
                }
                return string.Join(" ", names.ToArray());
            }

            internal void Complete()
            {
                lock (this)
                {
                    isCompleted = true;
                    if (waitHandle != null)
                    {
                        waitHandle.Set();
                    }
                }
                if (callback != null)
                {
                    callback(this);
                }
            }

            public object AsyncState
            {
                get { return state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    lock (this)
                    {
                        if (waitHandle == null)
                        {
                            waitHandle = new ManualResetEvent(isCompleted);
                        }
                        return waitHandle;
                    }
                }
            }

            // Only a message box waits for its answer.
            public bool CompletedSynchronously
            {
                get { return Buttons == null; }
            }

            public bool IsCompleted
            {
                get { return isCompleted; }
            }
        }
    }
}
