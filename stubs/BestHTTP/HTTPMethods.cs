// Stand-in for BestHTTP's HTTPMethods and HTTPRequestStates: the request methods and the states a request passes through.
namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post
	}

	public enum HTTPRequestStates
	{
		Initial,
		Queued,
		Processing,
		Finished,
		Error,
		ConnectionTimedOut,
		TimedOut
	}
}
