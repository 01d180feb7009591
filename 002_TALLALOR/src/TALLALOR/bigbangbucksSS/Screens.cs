using UnityEngine;

namespace TALLALOR.bigbangbucksSS {
	public class Screens : PMBaseScreens { }
}
