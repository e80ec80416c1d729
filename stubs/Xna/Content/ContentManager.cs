// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Content.ContentManager: Load<T> reads
// <application base directory>/<RootDirectory>/<assetName>.xnb in the stand-in's encoding (ContentReader.cs).
// Paths take / or \ and are matched case-insensitively, segment by segment, when the exact path is missing.
// Textures and fonts need no file and are blank placeholders (a 64x64 Texture2D; a SpriteFont); a missing
// effect is a blank Effect that answers every parameter and technique name; any other missing asset throws
// ContentLoadException. Load may be called from several threads at once.
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly IServiceProvider serviceProvider;

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, string.Empty)
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            // A null provider is accepted here, unlike XNA, which throws ArgumentNullException.
            this.serviceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Every call builds a new object and reads the file again, unlike XNA, which caches each
        /// asset by name and returns the same instance on later loads of that name.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            Type type = typeof(T);
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return (T)(object)new Texture2D(64, 64);
            }
            if (type == typeof(SpriteFont))
            {
                return (T)(object)new SpriteFont();
            }

            string path = ResolvePath(assetName);
            if (path == null)
            {
                if (type == typeof(Effect))
                {
                    return (T)(object)new Effect();
                }
                throw new ContentLoadException("Asset " + assetName + " (" + type.Name + ") was not found under " + RootDirectory + ".");
            }

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (ContentReader reader = new ContentReader(this, stream, assetName, FindGraphicsDevice()))
            {
                return reader.ReadObject<T>();
            }
        }

        private GraphicsDevice FindGraphicsDevice()
        {
            GraphicsDeviceManager manager = serviceProvider == null ? null : serviceProvider.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;
            return manager != null ? manager.GraphicsDevice : null;
        }

        // The asset's file, or null when there is none.
        private string ResolvePath(string assetName)
        {
            char[] separators = { '/', '\\' };
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string root = (RootDirectory ?? string.Empty).Replace('\\', '/');
            string start = Path.IsPathRooted(root) ? Path.GetPathRoot(root) : baseDirectory;
            if (Path.IsPathRooted(root))
            {
                root = root.Substring(start.Length);
            }
            string relative = root + "/" + assetName.Replace('\\', '/') + ".xnb";
            string[] segments = relative.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            string exact = Path.Combine(start, string.Join(Path.DirectorySeparatorChar.ToString(), segments));
            if (File.Exists(exact))
            {
                return exact;
            }

            string current = start;
            for (int i = 0; i < segments.Length; i++)
            {
                bool last = i == segments.Length - 1;
                string next = Path.Combine(current, segments[i]);
                if (segments[i] == "." || segments[i] == ".." || (last ? File.Exists(next) : Directory.Exists(next)))
                {
                    current = next;
                    continue;
                }
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string[] entries = last ? Directory.GetFiles(current) : Directory.GetDirectories(current);
                string match = null;
                foreach (string entry in entries)
                {
                    if (string.Equals(Path.GetFileName(entry), segments[i], StringComparison.OrdinalIgnoreCase))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return current;
        }
    }
}
