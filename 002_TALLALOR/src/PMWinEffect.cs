using UnityEngine;

/// <summary>
/// The big-win effect over the reels; it stays until the next spin releases it.
/// </summary>
[PMPrefab("prefabs/WinEffect/WinEffect")]
[PMRegisterBase(true)]
public class PMWinEffect : PMComponent
{
	public UILabel winLabel;

	[HideInInspector]
	public float win;

	public static void GenerateWinEffect(Reelset reelset, float win)
	{
		// A game with a big-win banner of its own shows it over the reelset as well.
		var screens = GetInstance<PMBaseScreens>(false, true);
		if (screens != null && screens.bigWin != null)
			GetInstance<PMBigWin>(screens.bigWin).AdjustPosition(reelset, Vector3.zero);

		var effect = GetInstance<PMWinEffect>(true, true);
		if (effect == null)
			return;

		effect.win = win;
		if (effect.winLabel)
			effect.winLabel.text = win.ToString("###,###,##0");
	}

	void OnClick()
	{
		Release();
	}
}
