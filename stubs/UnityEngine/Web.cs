// Stand-in for the Unity engine (UnityEngine, the legacy WWW): plain, real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// Form fields and files for a POST (url-encoded, or multipart when it has files).
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new();
		public void AddField(string k, string v) => fields.Add(new(k, v));
		public void AddField(string k, int v) => AddField(k, v.ToString());
		internal HttpContent Content() => new FormUrlEncodedContent(fields);
	}

	/// A download running in the background; a coroutine that yields it waits until isDone.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient http = new();
		readonly CancellationTokenSource cts = new();
		volatile bool done;
		public readonly string url;
		public bool isDone => done;
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public override bool keepWaiting => !done;

		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, form.Content()) { }
		WWW(string url, HttpContent body)
		{
			this.url = url;
			Task.Run(async () =>
			{
				try
				{
					var r = body == null ? await http.GetAsync(url, cts.Token) : await http.PostAsync(url, body, cts.Token);
					bytes = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { error = e.Message; }
				finally { done = true; }
			});
		}
		public void Dispose() => cts.Cancel();
	}
}
