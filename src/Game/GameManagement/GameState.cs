namespace Game.GameManagement
{
	/// <summary>
	/// Overall game states.
	/// Once a game has started, we will always be in one of these states.
	/// </summary>
	public enum GameState
	{
		/// <summary>
		/// Undefined; game manager not yet up and running.
		/// </summary>
		Undefined,

		/// <summary>
		/// Cars are on the starting grid.
		/// </summary>
		StartingGrid,

		/// <summary>
		/// We're playing!
		/// </summary>
		Playing,

		/// <summary>
		/// No more human players still on the track, but at least 
		/// one human is going through the motions of finishing.
		/// Computer cars continue racing, to maintain what they 
		/// perceive as a traffic jam.
		/// </summary>
		WaitingLastHumans,

		/// <summary>
		/// The race has now ended.
		/// </summary>
		Finished,

		/// <summary>
		/// A subset of the finished state, where we've both finished the 
		/// race and then lifted our hands off the wheel.
		/// </summary>
		ShowingResults,		
	}
}
