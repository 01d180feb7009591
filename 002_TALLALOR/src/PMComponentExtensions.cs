/// <summary>
/// Null tests that follow Unity's rules (a destroyed object counts as null), and a null-safe destroy.
/// </summary>
public static class PMComponentExtensions
{
	public static bool isNull(this UnityEngine.Object obj)
	{
		return obj == null;
	}

	public static bool isValid(this UnityEngine.Object obj)
	{
		return obj != null;
	}

	/// <summary>
	/// Destroy at the end of the frame in play mode, at once outside it.
	/// </summary>
	public static void SafeDestroy(this UnityEngine.Object obj)
	{
		if (obj == null)
			return;

		if (UnityEngine.Application.isPlaying)
			UnityEngine.Object.Destroy(obj);
		else
			UnityEngine.Object.DestroyImmediate(obj);
	}
}
