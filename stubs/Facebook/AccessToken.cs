// Stand-in for the Facebook SDK's AccessToken: the token of the signed-in user, if any.
namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string tokenString)
		{
			TokenString = tokenString;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
	}
}
