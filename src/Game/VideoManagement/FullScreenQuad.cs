/*
 * Draws a quad over the whole render target for post-processing passes. Its corners are given in
 * clip space, so the effect's vertex shader passes them through unchanged, and the texture
 * coordinates run from (0,0) at the top-left to (1,1) at the bottom-right. Both draw calls must be
 * made inside an effect pass the caller has begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.VideoManagement
{
    public class FullScreenQuad
    {
        private VertexDeclaration vertexDeclaration;
        private VertexPositionTexture[] vertices;

        /// <summary>
        /// Needs Globals.graphicsDevice, so it is created once the device exists.
        /// </summary>
        public FullScreenQuad()
        {
            vertexDeclaration = new VertexDeclaration(Globals.graphicsDevice, VertexPositionTexture.VertexElements);

            // Two clockwise triangles, which the default counter-clockwise culling keeps.
            vertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(-1,  1, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3( 1,  1, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3( 1,  1, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3( 1, -1, 0), new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
            };
        }

        /// <summary>
        /// Binds the quad's vertex declaration, then draws.
        /// </summary>
        public void Draw()
        {
            Globals.graphicsDevice.VertexDeclaration = vertexDeclaration;
            FastDraw();
        }

        /// <summary>
        /// Draws without binding the vertex declaration, for passes that follow a Draw with
        /// nothing else drawn in between.
        /// </summary>
        public void FastDraw()
        {
            Globals.graphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, vertices, 0, 2);
        }
    }
}
