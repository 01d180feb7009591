/// <summary>
/// A pop-up that the server announces (a message or an event): it shows the text it was given and
/// goes away when tapped.
/// </summary>
public class PMPopup : PMComponent
{
	public UILabel messageLabel;

	/// <summary>
	/// Opens the pop-up T (its title is the prefab's) with the text; null when it has no prefab.
	/// </summary>
	protected static T Open<T>(string message) where T : PMPopup
	{
		var popup = GetInstance<T>(true, true);
		if (popup == null)
			return null;

		if (popup.messageLabel)
			popup.messageLabel.text = message;

		return popup;
	}

	/// <summary>
	/// Handles a server message whose subject is the given one.
	/// </summary>
	protected static bool HandleMessageWith<T>(PMNetworkCore.MessageData msg, string subject) where T : PMPopup
	{
		if (msg.Subject != subject || InstanceExists<T>())
			return false;

		Open<T>(msg.Message);
		PMPlayerMessage.MarkAsViewed(msg);
		return true;
	}

	/// <summary>
	/// Handles a game event of the given kind.
	/// </summary>
	protected static bool HandleEventWith<T>(PMNetworkCore.EventData evt, string kind) where T : PMPopup
	{
		if (evt.@event != kind || InstanceExists<T>())
			return false;

		Open<T>(evt.data);
		PMGameEvents.MarkAsViewed(evt);
		return true;
	}

	protected virtual void OnClick()
	{
		Release();
	}
}
