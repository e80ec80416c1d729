// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Content.ContentLoadException: an asset could not be loaded.
using System;

namespace Microsoft.Xna.Framework.Content
{
    [Serializable]
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }

        public ContentLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
