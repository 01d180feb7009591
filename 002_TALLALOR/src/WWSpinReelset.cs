/*
 * Opens the Witches Riches feature instead of spinning when releasing a feature dialog reports
 * true; otherwise it spins normally.
 */
using UnityEngine;
using TALLALOR;

public class WWSpinReelset : DefaultSpinReelset<WWGameplay> {

	protected override void OnSpin () {
		if (ReleaseInstance<PMFeatureDialog>()) {
			GetInstance<WWWitchesRichesFeature>(GetInstance<WWScreens>().witchesRichesFeature);
		} else {
			base.OnSpin();
		}
	}
}
