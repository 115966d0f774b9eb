// Stand-in for the game's banner (cross-promotion) server: plain, a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

/// Answers each event POST (…/index4.php) with the config table read from tablePath (a short "ok" when there is none)
/// and serves the files in filesDir to a GET by file name.
public class BannerServer
{
	readonly HttpListener listener = new HttpListener();
	readonly string tablePath, filesDir;
	readonly List<Dictionary<string, string>> events = new List<Dictionary<string, string>>();

	public BannerServer(int port, string tablePath, string filesDir)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		this.tablePath = tablePath;
		this.filesDir = filesDir;
	}

	/// The form fields of each event POST received, oldest first (a copy).
	public Dictionary<string, string>[] Events
	{
		get
		{
			lock (events)
				return events.ToArray();
		}
	}

	public void Start()
	{
		listener.Start();
		Task.Run(Serve);
	}

	public void Stop()
	{
		listener.Close();
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Answer(context.Request, context.Response);
			}
			catch (HttpListenerException)
			{
				context.Response.Abort();
			}
		}
	}

	void Answer(HttpListenerRequest request, HttpListenerResponse response)
	{
		string file = Path.GetFileName(request.Url.AbsolutePath);
		byte[] body = null;
		if (request.HttpMethod == "POST" && file == "index4.php")
		{
			var fields = new Dictionary<string, string>();
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				foreach (var pair in reader.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			lock (events)
				events.Add(fields);
			body = Encoding.UTF8.GetBytes(File.Exists(tablePath) ? File.ReadAllText(tablePath) : "ok");
		}
		else if (request.HttpMethod == "GET" && file.Length > 0 && File.Exists(Path.Combine(filesDir, file)))
			body = File.ReadAllBytes(Path.Combine(filesDir, file));
		if (body == null)
			response.StatusCode = 404;
		else
			response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}
}
