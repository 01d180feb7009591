/// <summary>
/// A coroutine without arguments that PMComponent.ExecutePending waits on.
/// </summary>
public delegate System.Collections.IEnumerator BasicCoroutine();
