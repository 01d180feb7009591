// Stand-in for BestHTTP's HTTPResponse: the status code and the body as text of an answer.
namespace BestHTTP
{
	public class HTTPResponse
	{
		internal HTTPResponse(int statusCode, string text)
		{
			StatusCode = statusCode;
			DataAsText = text;
		}

		public int StatusCode { get; private set; }
		public string DataAsText { get; private set; }
	}
}
