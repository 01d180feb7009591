/// <summary>
/// The level-up pop-up; while it is up no spin starts. maxBetChanged is set when a level raises
/// the maximum bet, so the pop-up can say so.
/// </summary>
[PMModalComponent(true)]
[PMRegisterBase(true)]
public class PMLevelProgress : PMPopup
{
	public static bool maxBetChanged = false;

	public UILabel maxBetLabel;

	void Start()
	{
		if (maxBetLabel)
			maxBetLabel.gameObject.SetActive(maxBetChanged);
		maxBetChanged = false;
	}
}
