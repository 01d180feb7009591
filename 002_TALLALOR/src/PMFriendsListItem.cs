/*
 * One friend's row: stores the id, tab and online flag, shows the name and online mark on named
 * children, and puts the picture that arrives later on the "Image" child's material.
 */
using UnityEngine;

/// <summary>
/// A friends list row: the player's name, tab, online flag and picture.
/// </summary>
public class PMFriendsListItem : MonoBehaviour, IFriendsListItem
{
	public string playerID;
	public string tab;
	public bool online;

	Texture image;

	public Texture FriendImage
	{
		get { return image; }
		set
		{
			image = value;
			var picture = transform.FindChild("Image");
			var texture = picture ? picture.GetComponent<UITexture>() : null;
			// Without that child, its UITexture or a material, the picture is kept only in the
			// field.
			if (texture && texture.material)
				texture.material.mainTexture = value;
		}
	}

	public void Fill(string playerName, string id, string tabName, bool active)
	{
		playerID = id;
		tab = tabName;
		online = active;
		name = id;

		var label = transform.FindChild("Name");
		if (label && label.GetComponent<UILabel>())
			label.GetComponent<UILabel>().text = playerName;

		var status = transform.FindChild("Online");
		if (status)
			status.gameObject.SetActive(active);
	}
}
