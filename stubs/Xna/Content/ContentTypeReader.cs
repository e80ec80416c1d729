// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Content.ContentTypeReader<T>: the base of the game's own content
// readers, which ContentReader finds by reflection (see ContentReader.cs for the encoding).

namespace Microsoft.Xna.Framework.Content
{
    internal interface IContentTypeReader
    {
        object ReadAsObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : IContentTypeReader
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);

        object IContentTypeReader.ReadAsObject(ContentReader input)
        {
            return Read(input, default(T));
        }
    }
}
