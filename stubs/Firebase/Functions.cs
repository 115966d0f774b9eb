// Stand-in for Firebase Cloud Functions (Firebase.Functions): plain; it stands in for the receipt validation server, whose "validate" refuses every receipt.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Functions
{
	public class FirebaseFunctions
	{
		public static FirebaseFunctions DefaultInstance { get; } = new FirebaseFunctions();

		/// Each call as "name data" (host-readable).
		public readonly List<string> Calls = new List<string>();

		public HttpsCallableReference GetHttpsCallable(string name)
		{
			return new HttpsCallableReference(this, name);
		}
	}

	public class HttpsCallableReference
	{
		readonly FirebaseFunctions owner;
		readonly string name;

		internal HttpsCallableReference(FirebaseFunctions owner, string name)
		{
			this.owner = owner;
			this.name = name;
		}

		/// "validate" answers "0" (not valid); no other function exists.
		public Task<HttpsCallableResult> CallAsync(object data)
		{
			lock (owner.Calls)
				owner.Calls.Add(name + " " + data);
			if (name != "validate")
				return Task.FromException<HttpsCallableResult>(new InvalidOperationException("No function " + name));
			return Task.FromResult(new HttpsCallableResult { Data = "0" });
		}
	}

	public class HttpsCallableResult
	{
		public object Data { get; internal set; }
	}
}
