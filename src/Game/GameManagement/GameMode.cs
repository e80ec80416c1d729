/*
 * Race modes a game can start in, with Undefined as the zero default.
 */
namespace Game.GameManagement
{
	/// <summary>
	/// The available race modes.
	/// </summary>
	public enum GameMode
	{
		Undefined,

		QuickRace,

		Tournament,

		MirroredTournament,

		TimeAttack,

		Attract,
	}
}
