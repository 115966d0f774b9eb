using System;
using UnityEngine;

namespace Mimenia.SDK.Config
{
	/// The store platform; the names are URL segments.
	public enum PlatformType { IOS, AMAZON, ANDROID, XIAOMI }

	/// This build's bundle, from Resources/settings.json.
	public static class CurrentBundle
	{
		public static PlatformType platform => BundleManager.S.platform;
		public static string identifier => BundleManager.S.identifier;
		public static string version => BundleManager.S.version;
	}

	/// Store and ad settings of the bundle, from Resources/settings.json.
	public static class BundleManager
	{
		static Data s;

		internal static Data S => s ?? (s = JsonUtility.FromJson<Data>(Resources.Load<TextAsset>("settings").text));

		public static string GoogleAdsID => S.googleAdsId;
		public static string GoogleAdUnitId => S.googleAdUnitId;
		public static string[] AdsKeywords => S.keywords;
		public static string publicMarketKey => S.publicMarketKey;

		/// This app's store page.
		public static string AppLink() => S.appLink;

		[Serializable]
		internal class Data
		{
			public string identifier, version, googleAdsId, googleAdUnitId, publicMarketKey, appLink;
			public PlatformType platform;
			public string[] keywords;
		}
	}
}
