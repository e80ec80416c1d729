/*
 * Times of day used as keyframes, numbered 1 to 4 with Undefined as 0.
 */
namespace Game.SceneManagement
{
	/// <summary>
	/// Keyframe type identifier.
	/// </summary>
	public enum SceneTime
	{
		Undefined = 0,
		Morning = 1,
        Afternoon = 2,
		Evening = 3,
		Night = 4,
	};
}
