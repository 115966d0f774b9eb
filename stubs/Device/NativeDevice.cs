// Stand-in for the device's native side (installed apps, opened links, ids): tests set and read it.
using System.Collections.Generic;

/// What the device reports and what the game asked it to open.
public static class NativeDevice
{
	public static HashSet<string> InstalledPackages = new();
	public static List<string> OpenedUrls = new();
	public static string Imei = "";
	public static string InstallerId = "";
}
