using System;
using System.Collections.Generic;

/// <summary>
/// Player and system messages from the server, handed to their pop-ups once due and no modal is
/// up; a message no handler takes is only marked viewed. Viewed ids are sent back with the next
/// request.
/// </summary>
public static class PMPlayerMessage
{
	public static List<PMNetworkCore.MessageData> messageQueue = new List<PMNetworkCore.MessageData>();
	// player message ids which have already been viewed
	public static Dictionary<long, bool> messagesViewed = new Dictionary<long, bool>();
	// the system message viewed last, -1 for none
	public static long systemMessagesViewed = -1;

	static List<Func<PMNetworkCore.MessageData, bool>> messageHandlers = new List<Func<PMNetworkCore.MessageData, bool>>();

	public static void RegisterHandler(Func<PMNetworkCore.MessageData, bool> handler)
	{
		if (!messageHandlers.Contains(handler))
			messageHandlers.Add(handler);
	}

	public static bool IsViewed(PMNetworkCore.MessageData msg)
	{
		return msg.isSystemMessage ? systemMessagesViewed == msg.Created_Time : messagesViewed.ContainsKey(msg.Created_Time);
	}

	public static void MarkAsViewed(PMNetworkCore.MessageData msg)
	{
		if (msg == null)
			return;

		if (msg.isSystemMessage)
			systemMessagesViewed = msg.Created_Time;
		else
			messagesViewed[msg.Created_Time] = true;
	}

	public static void ProcessMessages()
	{
		DateTime now = PMCore.UTCNow();

		foreach (var msg in messageQueue.ToArray())
		{
			if (PMComponent.ModalExists)
				return;

			if (IsViewed(msg) || now < PMNetworkCore.ServerTimeToDateTime(msg.Created_Time).AddSeconds(msg.Delay))
				continue;

			bool used = false;
			foreach (var handler in messageHandlers)
			{
				if (handler(msg))
				{
					used = true;
					break;
				}
			}

			if (!used)
				MarkAsViewed(msg);
		}
	}
}
