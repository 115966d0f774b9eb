// Stand-in for the Facebook SDK (Facebook.Unity): plain; a payment is refused unless a test sets FacebookStandIn.Paying.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	/// Test-side switch and the record of Graph API calls ("POST /query").
	public static class FacebookStandIn
	{
		public static bool Paying;
		public static readonly List<string> ApiCalls = new List<string>();
	}

	public enum HttpMethod { POST }

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IPayResult : IResult { }
	public interface IGraphResult : IResult { }

	class Result : IPayResult, IGraphResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	/// The signed-in user's token; null until a test signs a user in.
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; set; }

		public string TokenString { get; }
		public string UserId { get; }

		public AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	public static class FB
	{
		/// Records the call; there is no Graph server, so a callback gets an error.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			FacebookStandIn.ApiCalls.Add(method + " " + query);
			callback?.Invoke(new Result { Error = "No Graph API server here" });
		}

		public static class Canvas
		{
			/// Paying: a result holding product_id and purchase_token; else an error result.
			public static void PayWithProductId(string productId, string action, string developerPayload, string testCurrency, FacebookDelegate<IPayResult> callback)
			{
				var result = new Result();
				if (FacebookStandIn.Paying)
					result.ResultDictionary = new Dictionary<string, object> { { "product_id", productId }, { "purchase_token", Guid.NewGuid().ToString("N") } };
				else
					result.Error = "The payment was not completed";
				callback?.Invoke(result);
			}
		}
	}
}
