using UnityEngine;

/// <summary>
/// A lobby label with the number of friends online, refreshed when the friend lists arrive.
/// </summary>
public class ShowOnlineFriends : MonoBehaviour
{
	public UILabel label;

	public static void PopulateFriendsList()
	{
		var list = PMComponent.GetInstance<PMFriendsList>(false, true);
		int online = list ? list.OnlineCount : 0;

		foreach (var shown in FindObjectsOfType<ShowOnlineFriends>())
			if (shown.label)
				shown.label.text = online.ToString();
	}
}
