/*
 * Groups a vertex declaration, a vertex buffer, an index buffer and a vertex stride in one object,
 * all unset until assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.SceneManagement
{
    public class GeometryBuffer
    {
        public VertexDeclaration VertexDeclaration = null;
        public VertexBuffer VertexBuffer = null;
        public IndexBuffer IndexBuffer = null;
        public int VertexStride = 0;
    }
}
