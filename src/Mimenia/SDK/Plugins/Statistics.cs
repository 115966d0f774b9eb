using System.Collections.Generic;

namespace Mimenia.SDK.Plugins
{
	/// The analytics reason for a grant or a spend.
	public enum StatisticTag { BankQuest, DailyBonus, Buy, Video, Purchase }

	/// Analytics: every reported event is kept in Log, oldest first.
	public static class Statistics
	{
		public static readonly List<string> Log = new List<string>();

		public static void VoteRequest() => Log.Add("vote_request");

		public static void VoteFollow() => Log.Add("vote_follow");
	}
}
