using System.IO;
using Microsoft.Xna.Framework;

namespace Game.StorageManagement
{
	/// <summary>
	/// Callback for actual save operations supplied by the user.
	/// </summary>
	public delegate void SaveAction(StreamWriter writer);
	
	/// <summary>
	/// Callback for actual loading operations supplied by the user.
	/// </summary>
	public delegate void LoadAction(StreamReader reader);
}
