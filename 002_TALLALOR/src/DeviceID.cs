/// <summary>
/// The device's stable id, sent as "udid" when the device logs in.
/// </summary>
public static class DeviceID
{
	public static string DeviceIDValue
	{
		get { return UnityEngine.SystemInfo.deviceUniqueIdentifier; }
	}
}
