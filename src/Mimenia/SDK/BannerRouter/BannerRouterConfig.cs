using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
	/// The events reported to the banner server; the numbers are the server's codes.
	public enum RouterEvent : byte { NONE, FIRST, LOGIN, CLICK, LEVEL, SHOWB, SHOWI, ICONGAME, ICONSTORE, PARAMS }

	/// Where the banner server is: the "serverURL" setting of Resources/banners.json.
	public static class BannerRouterConfig
	{
		static string url;

		public static string serverURL => url ??= (string)JsonObject.FromJson(Resources.Load<TextAsset>("banners").text)["serverURL"];
	}
}
