using UnityEngine;

/// <summary>
/// The bonus feature's intro dialog; a tap continues: it is done, and the game goes on.
/// </summary>
[PMRegisterBase(true)]
public class PMFeatureDialog : PMComponent
{
	public static System.Action ContinueGame;

	[HideInInspector]
	public bool done;

	public bool canUseTransition = true;

	protected virtual void Start()
	{
	}

	public virtual void Continue()
	{
		if (done)
			return;

		done = true;

		if (ContinueGame != null)
			ContinueGame();
	}

	void OnClick()
	{
		Continue();
	}
}
