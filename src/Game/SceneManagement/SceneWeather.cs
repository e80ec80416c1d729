/*
 * Weather conditions numbered 1 to 5, with Undefined as the zero default.
 */
namespace Game.SceneManagement
{
	/// <summary>
	/// The possible weather conditions.
	/// </summary>
	public enum SceneWeather
	{
		Undefined = 0,

		Sunny = 1,

		Cloudy = 2,

		Foggy = 3,

		Rainy = 4,

		Snowy = 5,
	};
}
