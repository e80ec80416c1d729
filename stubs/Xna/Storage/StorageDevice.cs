// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Storage: a storage device is a folder. Its root is the
// environment variable XNA_STORAGE_PATH if set, else $XDG_DATA_HOME, else ~/.local/share, then a subfolder
// named after the game's title: the AssemblyTitleAttribute (else the name) of the running Game subclass's
// assembly (the entry assembly when the game runs as its own exe, not under a test runner), else of the
// entry assembly. A container is a folder in it. The device is always connected.
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        internal StorageDevice()
        {
            string basePath = Environment.GetEnvironmentVariable("XNA_STORAGE_PATH");
            if (string.IsNullOrEmpty(basePath))
            {
                basePath = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            }
            if (string.IsNullOrEmpty(basePath))
            {
                basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Path.Combine(".local", "share"));
            }
            root = Path.Combine(basePath, TitleName());
        }

        private static string TitleName()
        {
            Assembly entry = Game.TitleAssembly ?? Assembly.GetEntryAssembly();
            if (entry == null)
            {
                return "Game";
            }
            object[] titles = entry.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (titles.Length > 0 && !string.IsNullOrEmpty(((AssemblyTitleAttribute)titles[0]).Title))
            {
                return ((AssemblyTitleAttribute)titles[0]).Title;
            }
            return entry.GetName().Name;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public string Path
        {
            get { return path; }
        }

        public void Dispose()
        {
        }
    }
}
