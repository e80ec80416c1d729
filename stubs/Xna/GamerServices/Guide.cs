// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices.Guide: the system overlay. The game runs as a trial
// (unpaid) unless test code sets SimulateTrialMode to false; the marketplace grants nothing. Message boxes
// print "[title] text" and complete at once with no button chosen; the storage device selector completes at
// once with a storage device (a folder, see Storage/StorageDevice.cs).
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
        private static volatile bool isVisible;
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
            get { return isVisible; }
            set { isVisible = value; }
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
            Console.WriteLine("[" + title + "] " + text);
            lastMessageBox = title + ": " + text;
            return Complete(new CompletedResult(state, null), callback);
        }

        // No button is ever chosen.
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(new CompletedResult(state, new StorageDevice()), callback);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            CompletedResult completed = result as CompletedResult;
            return completed != null ? completed.Device : null;
        }

        private static IAsyncResult Complete(CompletedResult result, AsyncCallback callback)
        {
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            private readonly object state;
            internal readonly StorageDevice Device;
            private ManualResetEvent waitHandle;

            internal CompletedResult(object state, StorageDevice device)
            {
                this.state = state;
                Device = device;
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
                            waitHandle = new ManualResetEvent(true);
                        }
                        return waitHandle;
                    }
                }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
