/*
 * Lifecycle of a tracked asset: unknown, loading from disk, resident in memory, then disposed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Game.ContentManagement
{
	/// <summary>
	/// High-level status of an asset.
	/// </summary>
	public enum AssetStatus
    {
		Unknown,		// Never heard of it.
		Loading,		// Still being loaded from disk.
		Active,			// Loaded and in memory.
		Disposed,		// No longer in memory.
	}
}
