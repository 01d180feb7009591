namespace TALLALOR.bigbangbucksSS {

	/// <summary>
	/// PMLevelLoader unchanged, given a type in this game's namespace.
	/// </summary>
	public class Preloader : PMLevelLoader { }

}
