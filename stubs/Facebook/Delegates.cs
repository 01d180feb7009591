// Stand-in for the Facebook SDK's callback types: InitDelegate, HideUnityDelegate and FacebookDelegate<T>.
namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
