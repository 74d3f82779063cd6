// Stand-in for Unity's platform services: PlayerPrefs kept in memory and in a file under the
// user's application-data folder, Application (bundle id, OpenURL prints the URL the phone would
// open) and WWW (a real HTTP GET on a background task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;

		static string FilePath => Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), Application.identifier, "PlayerPrefs.txt");

		/// <summary>Loads the saved values on first use.</summary>
		static Dictionary<string, int> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, int> ();
					if (File.Exists (FilePath)) {
						foreach (var line in File.ReadAllLines (FilePath)) {
							var parts = line.Split ('=');
							values [parts [0]] = int.Parse (parts [1]);
						}
					}
				}
				return values;
			}
		}

		public static int GetInt (string key, int defaultValue = 0)
		{
			return Values.TryGetValue (key, out var value) ? value : defaultValue;
		}

		public static void SetInt (string key, int value)
		{
			Values [key] = value;
		}

		public static void DeleteKey (string key)
		{
			Values.Remove (key);
		}

		public static void DeleteAll ()
		{
			Values.Clear ();
		}

		public static void Save ()
		{
			Directory.CreateDirectory (Path.GetDirectoryName (FilePath));
			File.WriteAllLines (FilePath, Values.Select (p => p.Key + "=" + p.Value));
		}
	}

	public static class Application
	{
		public const string identifier = "com.example.gempuzzle";

		public static void OpenURL (string url)
		{
			Console.WriteLine ("open " + url);
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (10) };
		volatile bool done;

		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone => done;

		public WWW (string url)
		{
			Task.Run (async () => {
				try {
					text = await client.GetStringAsync (url);
				} catch (Exception e) {
					error = e.Message;
				}
				done = true;
			});
		}
	}
}
