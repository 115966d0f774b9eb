// Stand-in for the Unity Channel store SDK (UnityEngine.Store): plain; no channel service exists here, so it reports failures.
namespace UnityEngine.Store
{
	public interface ILoginListener
	{
		void OnInitialized();
		void OnInitializeFailed(string message);
		void OnLogin(UserInfo userInfo);
		void OnLoginFailed(string message);
	}

	public class UserInfo
	{
	}

	public class AppInfo
	{
		public string appId, appKey, clientId, clientKey;
		public bool debug;
	}

	public static class StoreService
	{
		public static void Initialize(AppInfo appInfo, ILoginListener listener)
		{
			listener.OnInitializeFailed("No store channel service on this platform");
		}

		public static void Login(ILoginListener listener)
		{
			listener.OnLoginFailed("No store channel service on this platform");
		}
	}
}
