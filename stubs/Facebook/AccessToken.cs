// Stand-in for the Facebook SDK's AccessToken: the token and user id of the signed-in user, if any.
namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}
}
