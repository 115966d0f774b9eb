using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// The device's services: installed apps, links and ids. On this desktop platform the device
	/// stand-in answers.
	public static class NativeTools
	{
		public static string IMEI => NativeDevice.Imei;

		public static string InstallerId => NativeDevice.InstallerId;

		public static bool CheckPackageAppIsPresent(string pkg) => NativeDevice.InstalledPackages.Contains(pkg);

		/// <summary>The package of a store link: its "id=" value, else its last path segment.</summary>
		public static string BundleFromLink(string link)
		{
			int i = link.IndexOf("id=");
			string package = i < 0 ? link.Substring(link.LastIndexOf('/') + 1) : link.Substring(i + 3);
			int end = package.IndexOfAny(new[] { '&', '?' });
			return end < 0 ? package : package.Substring(0, end);
		}

		public static void OpenURL(string url)
		{
			Application.OpenURL(url);
		}

		/// <summary>Opens the app when it is installed (its android-app:// link), else its store page.</summary>
		public static void OpenAppLink(string link)
		{
			string package = BundleFromLink(link);
			OpenURL(CheckPackageAppIsPresent(package) ? "android-app://" + package : link);
		}
	}
}
