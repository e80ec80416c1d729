/*
 * Describes a scene entity by class name, instance name, transform and a loose string-keyed
 * property bag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game.SceneManagement.Objects;

namespace Game.SceneManagement
{
	public struct EntityDef
	{
		public string ClassName;
		public string Name;

		public Transform Transform;

		public Dictionary<string, object> Properties;
	}
}
