/*
 * Screen set for this game, holding the Witches Riches feature reference that WWSpinReelset opens.
 */
using UnityEngine;
using TALLALOR;

public class WWScreens : PMBaseScreens
{
	public WWWitchesRichesFeature witchesRichesFeature;
}
