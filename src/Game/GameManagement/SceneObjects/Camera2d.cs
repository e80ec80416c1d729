/*
 * Keeps a top-down camera over a bound scene object: each active update copies the target's X and
 * Z, keeps the camera's own height, then looks straight down with +Z as screen up. SetDistance
 * changes only that height, and with no bound object the camera holds its own position.
 */
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Microsoft.Xna.Framework;

namespace Game.GameManagement.SceneObjects
{
	public class Camera2d : CameraObject
	{
		private SceneObject bindedNode;
		public int player_index = -1;
		private float speed = 5;

		public Camera2d( SceneContext i_scene )
			: base( i_scene )
		{

		}

		public void BindSceneObject( SceneObject i_node )
		{
			if ( bindedNode != i_node )
			{
				bindedNode = i_node;
				AddDependency( i_node );
			}
		}

		public void SetPlayer( int i_index )
		{
			player_index = i_index;
		}

		public void SetDistance( float i_distance )
		{
			Vector3 bindedPos = transform.Position;
			bindedPos.Y = i_distance;
			SetLookAt( bindedPos, bindedPos + Vector3.Down, Vector3.UnitZ );
		}

		public void SetPosition( Vector3 i_position )
		{
			transform.Position = i_position;
		}

		public override void Update( float i_elapsedTime )
		{
			base.Update( i_elapsedTime );
			if ( !isActive )
				return;

			Vector3 bindedPos;
			if ( bindedNode != null )
			{
				bindedPos = bindedNode.Transform.Position;
				// Height stays the camera's own, so a value set through SetDistance survives while
				// following.
				bindedPos.Y = transform.Position.Y;
			}
			else
			{
				bindedPos = transform.Position;
			}
			
			SetLookAt( bindedPos, bindedPos + Vector3.Down, Vector3.UnitZ );
		}
	}
}
