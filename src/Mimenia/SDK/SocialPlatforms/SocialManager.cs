using Facebook.Unity;

namespace Mimenia.SDK.SocialPlatforms
{
	/// The social sign-in.
	public static class SocialManager
	{
		/// <summary>The Facebook user id; empty when logged out.</summary>
		public static string id => AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : string.Empty;
	}
}
