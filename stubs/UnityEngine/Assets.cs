// Stand-in for the Unity engine: assets from Resources/, PlayerPrefs and WWW requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal string text;
		public override string ToString() { return text; }
	}

	public class Sprite : Object { }

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>Reads Resources/ beside the game's assembly: .json and .txt give a TextAsset, .png a
	/// Sprite, .wav an AudioClip, each named after its file.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
				? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*").FirstOrDefault()
				: null;
			return file == null ? null : LoadFile(file);
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(LoadFile).OfType<T>().ToArray();
		}

		/// <summary>
		/// Does nothing and returns nothing in this stub, where Unity unloads assets that nothing
		/// references and returns an AsyncOperation to wait on.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		static Object LoadFile(string file)
		{
			if (loaded.TryGetValue(file, out Object asset)) return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file)) {
			case ".json":
			case ".txt":
				asset = new TextAsset { name = name, text = File.ReadAllText(file) };
				break;
			case ".png":
				asset = new Sprite { name = name };
				break;
			case ".wav":
				// The clip's length is its data chunk's size over the header's bytes per second.
				byte[] wav = File.ReadAllBytes(file);
				int byteRate = BitConverter.ToInt32(wav, 28);
				asset = new AudioClip { name = name, length = BitConverter.ToInt32(wav, 40) / (float)byteRate };
				break;
			default:
				return null;
			}
			return loaded[file] = asset;
		}
	}

	/// <summary>Keeps its values in one file under the user's data folder, or where the
	/// UNITY_PLAYERPREFS environment variable points.</summary>
	public static class PlayerPrefs
	{
		/// <summary>
		/// Changes stay in memory until Save or DeleteAll writes the file; nothing here saves when
		/// the process ends, unlike Unity, which also writes the preferences when the application
		/// quits.
		/// </summary>
		static Dictionary<string, string> values;

		static string FilePath {
			get {
				return Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin", "playerprefs.json");
			}
		}

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		static string Get(string key, char type)
		{
			return Values.TryGetValue(key, out string v) && v[0] == type ? v.Substring(1) : null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
		public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = "i" + value; }
		public static void SetFloat(string key, float value) { Values[key] = "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = "s" + value; }

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	/// <summary>A real HTTP GET that never leaves this machine: the UNITY_WWW_BASE environment
	/// variable (by default http://127.0.0.1:8642) replaces the URL's scheme, host and port.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool finished;

		public string error { get; private set; }
		public string text { get; private set; }
		public bool isDone { get { return finished; } }

		public WWW(string url)
		{
			string target = (Environment.GetEnvironmentVariable("UNITY_WWW_BASE") ?? "http://127.0.0.1:8642").TrimEnd('/') + new Uri(url).PathAndQuery;
			Task.Run(async () => {
				try {
					HttpResponseMessage response = await client.GetAsync(target);
					text = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				} catch (Exception e) {
					error = e.Message;
				}
				finished = true;
			});
		}
	}
}
