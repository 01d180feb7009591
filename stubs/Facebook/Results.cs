// Stand-in for the Facebook SDK's result types: IResult (Error, RawResult) and the login, app-link and app-request results.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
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
		public StandInResult(string rawResult, string error)
		{
			RawResult = rawResult;
			Error = error;
		}

		public string Error { get; private set; }
		public string RawResult { get; private set; }
	}
}
