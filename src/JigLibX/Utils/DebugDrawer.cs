/*
 * Queues wireframe line vertices from DrawShape calls during a frame, then draws them all at once
 * in Draw as a line list with a vertex-coloured BasicEffect. After a successful draw the queue is
 * cleared. Every two queued vertices form one segment. The effect is created in LoadContent, so
 * SetMatrices only works after content has loaded.
 */
using System.Collections.Generic;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Utils
{
	public class DebugDrawer : DrawableGameComponent
	{
		BasicEffect basicEffect = null;
		/// <summary>
		/// Vertices queued since the last draw, in pairs of line endpoints.
		/// </summary>
		List<VertexPositionColor> vertexData;
		VertexDeclaration vertexDeclaration;

		public DebugDrawer(Microsoft.Xna.Framework.Game game)
			: base(game)
		{
			vertexData = new List<VertexPositionColor>();
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			this.basicEffect = new BasicEffect(this.GraphicsDevice, null);
			// In XNA 3.x, DrawUserPrimitives uses the declaration currently on the device, so Draw
			// sets this VertexPositionColor layout each time.
			this.vertexDeclaration = new VertexDeclaration(this.GraphicsDevice, VertexPositionColor.VertexElements);
		}

		#region Initialization

		public override void Initialize()
		{
			base.Initialize();
		}

		#endregion

		public void SetMatrices(Matrix i_view, Matrix i_projection)
		{
			this.basicEffect.View = i_view;
			this.basicEffect.Projection = i_projection;
		}


		/// <summary>
		/// The skin's wireframe is in local space, and the world matrix places it in the scene.
		/// </summary>
		public void DrawShape(CollisionSkin i_skin, Matrix i_worldMatrix)
		{
			VertexPositionColor[] data = i_skin.GetLocalSkinWireframe();
			DrawShape(data, i_worldMatrix);
		}



		public override void Draw(GameTime gameTime)
		{
			// When nothing is queued or the component is disabled, nothing is drawn; vertices
			// queued while it is disabled are dropped.
			if ((vertexData.Count == 0) || (!this.Enabled))
			{
				vertexData.Clear();
				return;
			}

			this.GraphicsDevice.VertexDeclaration = this.vertexDeclaration;

			this.basicEffect.AmbientLightColor = Vector3.One;
			this.basicEffect.VertexColorEnabled = true;
			this.basicEffect.Begin();
			foreach (EffectPass pass in this.basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				// The vertex count is halved to get line segments, so six vertices draw three
				// lines. An odd trailing vertex is not drawn.
				this.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(
					Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, this.vertexData.ToArray(), 0, this.vertexData.Count/2);

				pass.End();
			}
			this.basicEffect.End();

			vertexData.Clear();
			base.Draw(gameTime);
		}

		public void DrawShape(List<Vector3> shape, Color color)
		{
			foreach (Vector3 v in shape)
				vertexData.Add(new VertexPositionColor(v, color));
		}

		public void DrawShape(List<Vector3> shape, Color color, bool closed)
		{

			DrawShape(shape, color);
		}

		public void DrawShape(List<VertexPositionColor> shape)
		{
			foreach (VertexPositionColor vertex in shape)
				vertexData.Add(vertex);
		}

		public void DrawShape(VertexPositionColor[] shape)
		{
			foreach (VertexPositionColor vertex in shape) {
				vertexData.Add( vertex );
			}
		}

		public void DrawShape( VertexPositionColor[] shape, Matrix transform ) {
			foreach ( VertexPositionColor vertex in shape ) {
				// VertexPositionColor is a struct, so changing the copy leaves the caller's array
				// as it was. Only the position is transformed, and the colour is kept.
				VertexPositionColor newVertex = vertex;
				newVertex.Position = Vector3.Transform( newVertex.Position, transform );
				vertexData.Add( newVertex );
			}
		}

		public void DrawShape(List<VertexPositionColor> shape, bool closed)
		{

			DrawShape(shape);
		}


	}
}
