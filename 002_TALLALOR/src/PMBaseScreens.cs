using UnityEngine;

/// <summary>
/// A game's screens: the prefabs of its feature dialog, Sugar Frenzy intro and screen, help and
/// gamble screens, and its big-win banner. Registered under its base name, so any game's screens
/// are found as PMBaseScreens.
/// </summary>
[PMRegisterBase(true)]
public class PMBaseScreens : PMComponent
{
	public PMFeatureDialog featureDialog;
	public TALLALOR.SugarFrenzySS.SugarFrenzyIntro sugarFrenzyIntro;
	public TALLALOR.SugarFrenzySS.SugarFrenzyFeature sugarFrenzyScreen;
	public PMHelpScreen helpScreen;
	public PMGamble gambleScreen;
	public PMBigWin bigWin;
}
