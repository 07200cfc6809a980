// Part of the plain Unity stand-in (see Engine.cs): value types, Time, Input, Application,
// PlayerPrefs and the components the scripts use, with only the members they call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public override string ToString() { return string.Format("({0}, {1}, {2})", x, y, z); }
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
		public static Quaternion identity { get { return new Quaternion(); } }
		public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Mathf
	{
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();
		/// <summary>An int from min up to, not including, max.</summary>
		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class Time
	{
		public static float deltaTime;
		public static float time;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size, unlike Unity, which reports the real screen.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
	}

	public enum SystemLanguage { English, Japanese }
	public enum KeyCode { Escape }
	public enum TouchPhase { Began, Ended }
	public struct Touch { public TouchPhase phase; }

	/// <summary>Touches and keys last one frame; the host gives them.</summary>
	public static class Input
	{
		private static readonly List<Touch> frameTouches = new List<Touch>();
		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static int touchCount { get { return frameTouches.Count; } }
		public static Touch[] touches { get { return frameTouches.ToArray(); } }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static void SimulateTouch() { frameTouches.Add(new Touch { phase = TouchPhase.Ended }); }
		public static void SimulateKeyDown(KeyCode key) { keysDown.Add(key); }
		internal static void EndFrame() { frameTouches.Clear(); keysDown.Clear(); }
	}

	public static class Application
	{
		private static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SnsSaving");
		public static readonly List<string> openedURLs = new List<string>();

		/// <summary>The host may point it elsewhere; it is created when read.</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			set { dataPath = value; }
		}

		public static void OpenURL(string url) { openedURLs.Add(url); }
	}

	/// <summary>Kept in PlayerPrefs.json under persistentDataPath, written on every change.</summary>
	public static class PlayerPrefs
	{
		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		private static Dictionary<string, string> Load()
		{
			return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
		}
		private static void Set(string key, string value)
		{
			var prefs = Load();
			prefs[key] = value;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
		}

		public static bool HasKey(string key) { return Load().ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		/// <summary>
		/// A value stored by SetString that is not a number makes GetInt throw FormatException, and
		/// GetString returns a value stored by SetInt. Unity returns the default when the key holds
		/// another type.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) { string v; return Load().TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value); }
		public static string GetString(string key, string defaultValue = "") { string v; return Load().TryGetValue(key, out v) ? v : defaultValue; }
		public static void Save() { }
	}

	public enum TextureFormat { RGB24 }

	public class Texture2D : Object
	{
		public readonly int width, height;
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
		/// <summary>
		/// Copies nothing, unlike Unity, which reads screen pixels into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public float normalizedTime;
		public bool IsName(string name) { return stateName == name; }
	}

	/// <summary>
	/// Plays a list of states in order, each lasting stateLength seconds; the trigger moves to the
	/// next state. The host sets the list as the scene's controller would.
	/// </summary>
	public class Animator : Behaviour
	{
		public List<string> states = new List<string>();
		public string trigger = "Start";
		public float stateLength = 1f;
		private int current;
		private float timeInState;

		public void Play(string stateName) { current = Math.Max(0, states.IndexOf(stateName)); timeInState = 0; }
		public void SetTrigger(string name)
		{
			if (name != trigger || current + 1 >= states.Count) return;
			current++;
			timeInState = 0;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { stateName = states.Count > 0 ? states[current] : "", normalizedTime = timeInState / stateLength };
		}
		public void Update(float deltaTime) { timeInState += deltaTime; }
		internal override void FrameUpdate() { Update(Time.deltaTime); }
	}

	public class AudioSource : Behaviour
	{
		public bool mute;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true once Play is called; in Unity it turns false when the clip ends.
		/// </summary>
		public void Play() { isPlaying = true; }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying;
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Slider : Behaviour
	{
		/// <summary>
		/// Not clamped, unlike Unity's Slider, which keeps value between minValue and maxValue.
		/// </summary>
		public float value;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	/// <summary>
	/// Loads a scene at the start of the next frame through the builder the host registered for
	/// its name; a scene with no builder is blank.
	/// </summary>
	public static class SceneManager
	{
		private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		public static readonly List<string> loadedScenes = new List<string>();

		public static void RegisterScene(string sceneName, Action build) { builders[sceneName] = build; }

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var operation = new AsyncOperation();
			EngineLoop.pending.Add(() =>
			{
				if (mode == LoadSceneMode.Single) EngineLoop.UnloadScene();
				Action build;
				if (builders.TryGetValue(sceneName, out build)) build();
				EngineLoop.AwakeNew();
				loadedScenes.Add(sceneName);
				operation.isDone = true;
			});
			return operation;
		}
	}
}
