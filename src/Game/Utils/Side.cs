/*
 * Position classes On, Back, Front and Split, with Undefined as the zero default.
 */
namespace Game.Utils
{
	public enum Side {
		Undefined, 
		On, 
		Back, 
		Front, 
		Split
	}
}
