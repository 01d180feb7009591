// Stand-in for the Facebook SDK's result types: IResult (Error, RawResult, Cancelled) and the login, app-link and app-request results.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	internal sealed class StandInResult : ILoginResult, IAppLinkResult, IAppRequestResult
	{
		public StandInResult(string rawResult, bool cancelled, string error)
		{
			RawResult = rawResult;
			Cancelled = cancelled;
			Error = error;
		}

		public string Error { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
	}
}
