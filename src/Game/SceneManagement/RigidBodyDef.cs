/*
 * In-memory description of a rigid body to place in the map: model name, transform and mass,
 * everything needed to create an instance.
 */
using Microsoft.Xna.Framework;
using Game.VideoManagement;
using Game.InputManagement;
using Game.GameManagement;
using Game.ContentManagement;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace Game.SceneManagement
{
	/// <summary>
	/// Defines a rigidbody described fully in memory, ready to create
	/// an instance in the map.
	/// </summary>
	public struct RigidBodyDef
	{
		public string model;
		public Transform transform;
		public float mass;
	}
}
