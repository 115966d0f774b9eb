using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
	public enum FileType { SETTINGS, PICTURE, ICON }

	public enum FileParam { DESCR, WEIGHT, SHOWTIME }

	/// One remote file: its source, checksum, store link and values, and its local copy.
	public class LoadedFile
	{
		public readonly string key;
		public readonly FileType type;
		public string url, check, link, asString;
		public bool fileActual;
		internal bool busy;
		internal readonly string path;
		internal readonly Dictionary<FileParam, string> values = new Dictionary<FileParam, string>();
		Texture2D texture;

		public LoadedFile(string key, FileType type, string path)
		{
			this.key = key;
			this.type = type;
			this.path = path;
		}

		public bool loaded => File.Exists(path);

		public Texture asTexture
		{
			get
			{
				if (texture == null && loaded)
				{
					texture = new Texture2D(2, 2);
					texture.LoadImage(File.ReadAllBytes(path));
				}
				return texture;
			}
		}

		/// <summary>Drops the local copy, so the file is downloaded again.</summary>
		public void Clear()
		{
			if (loaded)
			{
				File.Delete(path);
			}
			texture = null;
		}

		public void SetValue(FileParam p, string v)
		{
			values[p] = v;
		}

		public string GetValue(FileParam p) => values.TryGetValue(p, out var v) ? v : string.Empty;

		public int GetIntValue(FileParam p) => int.TryParse(GetValue(p).TrimEnd('%'), out var v) ? v : 0;
	}

	/// A download cache for a named set of files, kept under persistentDataPath/name/ and fetched
	/// with WWW in coroutines on the owner; a url may be relative to the server address.
	public class FileLoader
	{
		readonly string dir, server;
		readonly MonoBehaviour owner;
		readonly List<LoadedFile> list = new List<LoadedFile>();

		public FileLoader(string name, MonoBehaviour owner, string serverAddress)
		{
			dir = Path.Combine(Application.persistentDataPath, name);
			this.owner = owner;
			server = serverAddress;
		}

		public IEnumerable<LoadedFile> files => list;

		public LoadedFile getFile(string key, FileType t)
		{
			var f = list.Find(x => x.key == key && x.type == t);
			if (f == null)
			{
				list.Add(f = new LoadedFile(key, t, Path.Combine(dir, (int)t + Uri.EscapeDataString(key))));
			}
			return f;
		}

		public void Actualize(bool v)
		{
			list.ForEach(f => f.fileActual = v);
		}

		public void DelNonActual()
		{
			list.FindAll(f => !f.fileActual).ForEach(f => f.Clear());
			list.RemoveAll(f => !f.fileActual);
		}

		/// <summary>Downloads each file not on disk; onLoaded gets true when no download is left.</summary>
		public void UpdateFiles(Action<bool> onLoaded)
		{
			foreach (var f in list.FindAll(x => !x.loaded && !x.busy && !string.IsNullOrEmpty(x.url)))
			{
				owner.StartCoroutine(Download(f, onLoaded));
			}
		}

		IEnumerator Download(LoadedFile f, Action<bool> onLoaded)
		{
			f.busy = true;
			var www = new WWW(new Uri(new Uri(server), f.url).AbsoluteUri);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(f.path, www.bytes);
			}
			f.busy = false;
			onLoaded(!list.Exists(x => x.busy));
		}

		/// <summary>The index: per file (type digit + key) its url, checksum, link and values.</summary>
		public JsonObject Serialize()
		{
			var o = new JsonObject();
			foreach (var f in list)
			{
				var v = new JsonObject { { "u", f.url }, { "c", f.check }, { "l", f.link } };
				foreach (var p in f.values)
				{
					v[p.Key.ToString()] = p.Value;
				}
				o[(int)f.type + f.key] = v;
			}
			return o;
		}

		public void Deserialize(string s)
		{
			foreach (var kv in JsonObject.FromJson(s))
			{
				var v = (JsonObject)kv.Value;
				var f = getFile(kv.Key.Substring(1), (FileType)(kv.Key[0] - '0'));
				f.url = v["u"] as string;
				f.check = v["c"] as string;
				f.link = v["l"] as string;
				foreach (var p in v)
				{
					if (Enum.TryParse(p.Key, out FileParam fp))
					{
						f.SetValue(fp, p.Value as string);
					}
				}
			}
		}
	}
}
