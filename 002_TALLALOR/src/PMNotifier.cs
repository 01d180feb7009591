/// <summary>
/// A shared value kept in PMSharedStorage, whose listeners are cleared on a scene load.
/// </summary>
public interface PMNotifier
{
	void ClearListeners();
}
