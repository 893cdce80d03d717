// Stand-in for Unity's platform classes: Screen, Application, SystemInfo, Debug, Input and Event.
// Setters Unity lacks (platform, language, data path, the Set* input methods) are the stand-in's own:
// the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static partial class Screen
	{
		static Resolution display = new Resolution { width = 1280, height = 720, refreshRate = 60 };
		static bool full;
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get; set; } = 96;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static Resolution currentResolution { get { return full ? new Resolution { width = width, height = height, refreshRate = display.refreshRate } : display; } }
		public static bool fullScreen
		{
			get { return full; }
			set { if (full != value) { full = value; Engine.Print("Screen: " + (full ? "full screen" : "windowed")); } }
		}
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// Applied at once here; Unity applies a resolution change at the end of the frame.
			Screen.width = width; Screen.height = height; full = fullscreen;
			Engine.Print("Screen: " + width + " x " + height + (fullscreen ? " full screen" : " windowed"));
		}
		/// <summary>The stand-in's own: the display the host runs on.</summary>
		public static void SetDisplay(int width, int height, bool fullscreen, float dpi = 96)
		{
			display = new Resolution { width = width, height = height, refreshRate = 60 };
			Screen.width = width; Screen.height = height; full = fullscreen; Screen.dpi = dpi;
			autorotateToPortrait = autorotateToPortraitUpsideDown = false;
		}
	}

	public static partial class Application
	{
		/// <summary>Settable: the stand-in's own.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		/// <summary>
		/// Fixed at false here, unlike Unity, which gives true when running inside the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Fixed at true here; in Unity it is false in the Editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		/// <summary>Settable: the stand-in's own.</summary>
		public static string persistentDataPath { get; set; } = "";
		public static string dataPath { get; } = AppContext.BaseDirectory;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>
		/// Only stored here; Unity uses it to cap the frame rate.
		/// </summary>
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Only prints the URL; Unity opens it with the system's default handler.
		/// </summary>
		public static void OpenURL(string url) { Engine.Print("Application.OpenURL: " + url); }
		/// <summary>
		/// Only sets Engine.QuitRequested and prints; Unity's Quit shuts the player down itself.
		/// </summary>
		public static void Quit() { Engine.QuitRequested = true; Engine.Print("Application.Quit"); }
	}

	public static partial class SystemInfo
	{
		public static string deviceModel { get; } = "PC";
	}

	public static partial class Debug
	{
		public static void Log(object message) { Engine.Print(message == null ? "Null" : message.ToString()); }
		/// <summary>
		/// Prints through Log with an "Error: " prefix rather than logging at error level as Unity
		/// does.
		/// </summary>
		public static void LogError(object message) { Log("Error: " + message); }
		public static void LogException(Exception exception) { Engine.LogException(exception); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
		static readonly HashSet<string> buttonsHeld = new HashSet<string>(), buttonsDown = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = new Touch[0];

		/// <summary>Settable: the stand-in's own (true with a mouse, false on a phone).</summary>
		public static bool mousePresent { get; set; } = true;
		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static bool GetMouseButton(int button) { return held[button]; }
		public static bool GetMouseButtonDown(int button) { return down[button]; }
		public static bool GetMouseButtonUp(int button) { return up[button]; }
		public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }
		public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0; }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }

		/// <summary>The stand-in's own: a mouse button goes down or up (this frame's edge).</summary>
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !held[button]) down[button] = true;
			if (!pressed && held[button]) up[button] = true;
			held[button] = pressed;
		}
		/// <summary>The stand-in's own: a virtual button and its axis value (Cancel, Horizontal, Vertical).</summary>
		public static void SetButton(string name, bool pressed, float axis = 0)
		{
			if (pressed && buttonsHeld.Add(name)) buttonsDown.Add(name);
			if (!pressed) buttonsHeld.Remove(name);
			axes[name] = pressed ? axis : 0;
		}
		/// <summary>The stand-in's own: the touches of this frame.</summary>
		public static void SetTouches(params Touch[] touches) { touchList = touches; }

		internal static void EndFrame()
		{
			Array.Clear(down, 0, 3); Array.Clear(up, 0, 3);
			buttonsDown.Clear();
			mouseScrollDelta = Vector2.zero;
		}
		internal static void Reset()
		{
			EndFrame(); Array.Clear(held, 0, 3); buttonsHeld.Clear(); axes.Clear();
			touchList = new Touch[0]; mousePosition = Vector3.zero; mousePresent = true;
		}
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public partial class Event
	{
		/// <summary>Settable: the host sets a scroll event for the frame's OnGUI.</summary>
		public static Event current { get; set; } = new Event();
		public EventType type = EventType.Repaint;
		public Vector2 delta;
		public Vector2 mousePosition;
	}
}
