/*
 * On wake, fills the awards dialog's static title and graphic from this level's game info. It then
 * creates the dialog hidden under the help screen and hands it to the awards button. Levels
 * without a short name get no dialog.
 */
using UnityEngine;

public class WWHelpScreen : MonoBehaviour {

	public WWHelpScreenButton awButton;
	public PMAwardsDialog awardsDialog;
	
	void Awake() {
		string shortName = PMGameInfo.GameInfo.GetGameShortName(Application.loadedLevelName);
		
		if(shortName==null)
			return;
		
		PMAwardsDialog.awardSpriteName = PMGameInfo.GameInfo.Data[shortName].AwardGraphic;
		PMAwardsDialog.gameName = PMGameInfo.GameInfo.Data[shortName].GameTitle;
		PMAwardsDialog.getSpriteFromAtlas = false;
		
		GameObject awardScreen = PMComponent.InstantiatePrefab(awardsDialog.gameObject, transform);
		awardScreen.SetActive(false);
		awButton.screen = awardScreen;
	} 
}
