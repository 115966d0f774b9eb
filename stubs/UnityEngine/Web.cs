// Stand-in for the Unity engine (UnityEngine, the legacy WWW): plain, real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// Form fields for a POST, sent url-encoded.
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new();
		public void AddField(string k, string v) => fields.Add(new(k, v));
		internal HttpContent Content() => new FormUrlEncodedContent(fields);
	}

	/// A download running in the background; a coroutine that yields it waits until isDone.
	public class WWW
	{
		static readonly HttpClient http = new();
		volatile bool done;
		public bool isDone => done;
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);

		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, form.Content()) { }
		WWW(string url, HttpContent body)
		{
			Task.Run(async () =>
			{
				try
				{
					var r = body == null ? await http.GetAsync(url) : await http.PostAsync(url, body);
					bytes = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { error = e.Message; }
				finally { done = true; }
			});
		}
	}
}
