// Stand-in for the Unity engine: time, application, log, screen, saved prefs, input (set by the
// host as the phone would) and layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>Game time follows timeScale; realtimeSinceStartup is the frame loop's simulated real clock.</summary>
	public static class Time
	{
		public static float timeScale = 1f;
		public static float time { get { return (float)EngineHost.Now; } }
		/// <summary>The fixed step inside FixedUpdate, else the frame's game time.</summary>
		public static float deltaTime { get { return EngineHost.inFixedStep ? EngineHost.FixedStep : EngineHost.deltaTime; } }
		public static float realtimeSinceStartup { get { return (float)EngineHost.realtime; } }
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static string loadedLevelName { get { return EngineHost.loadedLevel; } }

		/// <summary>At the end of the frame the roots not kept are destroyed and the host builds the scene.</summary>
		public static void LoadLevel(string name) { EngineHost.pendingLevel = name; }

		/// <summary>Recorded for the host; the prefs are written, as on quitting.</summary>
		public static void Quit()
		{
			PlayerPrefs.Save();
			EngineHost.QuitRequested = true;
		}

		public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }
	}

	/// <summary>To standard error: standard output is what the player sees.</summary>
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 480;
		public static int height { get; internal set; } = 800;
		public static int sleepTimeout;
		static ScreenOrientation current = ScreenOrientation.Portrait;

		/// <summary>Turning between portrait and landscape swaps width and height, as the phone turns.</summary>
		public static ScreenOrientation orientation {
			get { return current; }
			set {
				if ((value == ScreenOrientation.LandscapeLeft) != (width > height)) {
					int w = width;
					width = height;
					height = w;
				}
				current = value;
			}
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	/// <summary>Kept in memory; Save writes them to the file the host or a test set (EngineHost.PrefsPath).</summary>
	public static class PlayerPrefs
	{
		internal static string path;
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal static void Open(string file)
		{
			path = file;
			values.Clear();
			if (file == null || !File.Exists(file)) return;
			foreach (KeyValuePair<string, string> e in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))) {
				string v = e.Value.Substring(2);
				values[e.Key] = e.Value[0] == 'i' ? int.Parse(v, CultureInfo.InvariantCulture)
					: e.Value[0] == 'f' ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
			}
		}

		/// <summary>One JSON object of key to "i:", "f:" or "s:" and the value.</summary>
		public static void Save()
		{
			if (path == null) return;
			SortedDictionary<string, string> saved = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (KeyValuePair<string, object> e in values)
				saved[e.Key] = (e.Value is int ? "i:" : e.Value is float ? "f:" : "s:") + Convert.ToString(e.Value, CultureInfo.InvariantCulture);
			File.WriteAllText(path, JsonSerializer.Serialize(saved, new JsonSerializerOptions { WriteIndented = true }));
		}

		public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27, Menu = 319 }

	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, TouchPhase phase) { this.fingerId = fingerId; this.position = position; this.phase = phase; }
		public int fingerId { get; }
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	public class Compass
	{
		public bool enabled { get; set; }
	}

	/// <summary>What the host sets through EngineHost; the first touch stands in for the mouse, as on the phone.</summary>
	public static class Input
	{
		static Touch[] current = new Touch[0];
		static Vector2 mouse;
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static int touchCount { get { return current.Length; } }
		public static Vector3 acceleration { get; internal set; }
		public static Compass compass { get; } = new Compass();
		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && current.Length > 0 && current[0].phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && current.Length > 0 && current[0].phase == TouchPhase.Ended; }

		internal static void SetTouches(Touch[] touches)
		{
			current = touches;
			if (touches.Length > 0) mouse = touches[0].position;
		}

		/// <summary>After a frame: keys up, ended touches gone, new and moved ones stationary.</summary>
		internal static void NextFrame()
		{
			keys.Clear();
			current = Array.ConvertAll(Array.FindAll(current, t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled),
				t => new Touch(t.fingerId, t.position, TouchPhase.Stationary));
		}

		internal static void Clear()
		{
			current = new Touch[0];
			keys.Clear();
			axes.Clear();
			acceleration = Vector3.zero;
		}
	}

	public struct LayerMask
	{
		/// <summary>The layer's number from the names the host set (EngineHost.LayerNames); -1 if none.</summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(EngineHost.LayerNames, layerName); }
	}
}
