// The host does the engine's part: it reads the options, sets the stand-ins up, builds the scenes
// (Scenes.cs), runs frames and turns typed commands into input, printing the log as it goes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public partial class GameHost
{
	/// <summary>
	/// Every Step advances the engine by exactly this much, so Wait(1) runs 30 frames however long
	/// the real work takes.
	/// </summary>
	public const float FrameLength = 1f / 30;

	/// <summary>
	/// A relative path resolves against the working directory. The result becomes
	/// Application.persistentDataPath in Start, and the cloud folder defaults to a name derived
	/// from it.
	/// </summary>
	readonly string data = Path.GetFullPath("data");
	string cloud;
	readonly string startIn;
	readonly bool signedIn, fullscreen, demo, showScreenSelector;
	readonly RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	readonly SystemLanguage language = SystemLanguage.English;
	readonly int width = 1280, height = 720;
	/// <summary>
	/// Input actions queued by Click, Drag, Pinch and Scroll. They run inside the engine's next
	/// input phase and are then dropped.
	/// </summary>
	readonly List<Action> events = new List<Action>();

	/// <summary>
	/// Options are read left to right, and an option that takes a value consumes the next argument
	/// through ++i. A later copy of an option overrides an earlier one, which matters because
	/// Program puts the saved options ahead of the new ones. A value option at the very end throws
	/// IndexOutOfRangeException, and an unknown word throws ArgumentException.
	/// </summary>
	public GameHost(params string[] args)
	{
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data": data = Path.GetFullPath(args[++i]); break;
				case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true); break;
				case "--signed-in": signedIn = true; break;
				case "--cloud": cloud = Path.GetFullPath(args[++i]); break;
				case "--screen":
					// "--screen 1920x1080" splits into "1920" and "1080". A value without an x has
					// no second part, so reading it throws.
					var size = args[++i].Split('x');
					width = int.Parse(size[0]); height = int.Parse(size[1]);
					break;
				case "--fullscreen": fullscreen = true; break;
				case "--language": language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), args[++i], true); break;
				case "--demo": demo = true; break;
				case "--start-in": startIn = args[++i]; break;
				case "-show-screen-selector": showScreenSelector = true; break;
				default: throw new ArgumentException("Unknown option " + args[i]);
			}
		}
		// The default is set after the loop so it follows the final --data whatever the option
		// order, e.g. /home/run/data gives /home/run/data.cloud.
		if (cloud == null) cloud = data + ".cloud";
	}

	/// <summary>A fresh player: the settings, the assets, the scenes, and the first frame.</summary>
	public void Start()
	{
		// Static fields live as long as the process, so these flags are put back to false here in
		// case an earlier run in the same process changed them.
		Engine.Reset();
		TitleScreen.forceMultipleSlots = false;
		Credits.warp = false;
		Application.platform = platform;
		Application.persistentDataPath = data;
		Application.systemLanguage = language;
		// Mobile platforms get no mouse and a 320 DPI screen. Others get a mouse and 96 DPI, which
		// the touch and mouse size settings on the level camera depend on.
		Input.mousePresent = !Application.isMobilePlatform;
		Screen.SetDisplay(width, height, fullscreen, Application.isMobilePlatform ? 320 : 96);
		PlayGamesPlatform.SignedIn = signedIn;
		PlayGamesPlatform.CloudFolder = cloud;
		Directory.CreateDirectory(data);
		if (showScreenSelector)
		{
			Engine.Print("Screen selector: " + Screen.currentResolution + (fullscreen ? ", full screen" : ", windowed"));
		}
		// The queue is copied and cleared before running, so an action that queues another defers
		// it to the following frame instead of running it in this pass.
		Engine.InputPhase = () =>
		{
			var now = events.ToArray();
			events.Clear();
			foreach (var e in now) e();
		};
		// Assets must load first because RegisterScenes reads levels.Metadata. RegisterScenes also
		// wraps the InputPhase assigned above, so that assignment has to come before it.
		LoadAssets();
		RegisterScenes();
		if (startIn != null) Engine.LoadScene(startIn);
		Engine.LoadScene("Main");
		// One frame runs so the requested scenes are loaded and awake before the first command
		// arrives.
		Step();
	}

	public void Step() { Engine.Step(FrameLength); }

	public void Wait(float seconds)
	{
		// The frame count is ceil(seconds × 30 − 0.001). The small subtraction keeps float error
		// from adding a frame: 1 s gives 30 frames, not 31, and 0.05 s gives ceil(1.499) = 2. The
		// loop also stops as soon as a quit is requested.
		for (int i = 0; i < Mathf.CeilToInt(seconds / FrameLength - 0.001f) && !Engine.QuitRequested; i++) Step();
	}

	/// <summary>Runs one typed command; false once the game has quit.</summary>
	public bool Run(string line)
	{
		// Runs of spaces collapse, so a blank or all-space line does nothing and does not advance
		// a frame.
		var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string command = words[0];
		// Only HostException is caught and printed. A missing argument (IndexOutOfRangeException)
		// or a malformed number (FormatException) reaches the caller.
		try
		{
			switch (command)
			{
				case "wait": Wait(Number(words[1])); break;
				// Object names may contain spaces. Name joins every word between the command and
				// the trailing numbers, e.g. "click Play Button" finds "Play Button".
				case "click": Click(Find(Name(words, 0))); break;
				// "drag Map 10 20 300 40" has four trailing numbers: the name is "Map", from is
				// (10, 20) and to is (300, 40).
				case "drag": Drag(Find(Name(words, 4)), Point(words, 4), Point(words, 2), PointerEventData.InputButton.Left); break;
				case "rdrag": Drag(Find(Name(words, 4)), Point(words, 4), Point(words, 2), PointerEventData.InputButton.Right); break;
				case "key": Key(words[1]); break;
				case "scroll": Scroll(Number(words[1]), new Vector2(Number(words[2]), Number(words[3]))); break;
				// The last word is the value, and every word between the command and it forms the
				// slider's name.
				case "slide": Slide(Find(Name(words, 1)).GetComponent<Slider>(), Number(words[words.Length - 1])); break;
				// Eight trailing numbers: both fingers' start points, then both end points, in the
				// order a0, b0, a1, b1 that Pinch takes.
				case "touch": Pinch(Find(Name(words, 8)), Point(words, 8), Point(words, 6), Point(words, 4), Point(words, 2)); break;
				// The pause change is followed by one frame so it takes effect before the next
				// command.
				case "pause": Engine.Pause(true); Step(); break;
				case "resume": Engine.Pause(false); Step(); break;
				case "tree": Tree(); break;
				case "inspect": Inspect(Name(words, 0)); break;
				case "quit": Engine.QuitRequested = true; break;
				default: Engine.Print("Unknown command: " + command); break;
			}
		}
		catch (HostException e) { Engine.Print(e.Message); }
		return !Engine.QuitRequested;
	}

	/// <summary>
	/// Marks errors in the command's own arguments or targets. Run prints these instead of letting
	/// them escape.
	/// </summary>
	class HostException : Exception { public HostException(string message) : base(message) { } }

	/// <summary>
	/// The invariant culture keeps "0.5" parsing the same whatever the machine's locale.
	/// </summary>
	static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }
	/// <summary>
	/// Skips the command and drops the last numbers words. ["drag","Big","Map","1","2","3","4"]
	/// with 4 gives "Big Map".
	/// </summary>
	static string Name(string[] words, int numbers) { return string.Join(" ", words.Skip(1).Take(words.Length - 1 - numbers)); }
	/// <summary>
	/// Reads two consecutive words starting fromEnd words from the end. With 4 on seven words, that
	/// is indices 3 and 4.
	/// </summary>
	static Vector2 Point(string[] words, int fromEnd) { return new Vector2(Number(words[words.Length - fromEnd]), Number(words[words.Length - fromEnd + 1])); }

	static GameObject Find(string name)
	{
		var found = GameObject.Find(name);
		// Unity's GameObject.Find sees only active objects, so a hidden button is reported here
		// rather than clicked.
		if (found == null) throw new HostException("No active object named " + name);
		return found;
	}

	static IEnumerable<GameObject> All()
	{
		// Walks every loaded scene, including inactive objects (the true argument), depth first
		// from each root.
		for (int i = 0; i < SceneManager.sceneCount; i++)
			foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
				foreach (var t in root.GetComponentsInChildren<Transform>(true))
					yield return t.gameObject;
	}

	// Input: events are sent in the next frame's input phase, as Unity's input module does.

	static Vector2 ScreenPoint(GameObject target)
	{
		// UI objects use their rect's centre in world space. This equals screen pixels because
		// FitCanvas makes each root canvas screen-sized with its corner at the origin.
		if (target.transform is RectTransform rect) return rect.TransformPoint(rect.rect.center);
		var camera = Camera.main;
		// Non-UI objects are projected through the MainCamera-tagged camera. Without one, the
		// point falls back to (0, 0).
		return camera == null ? Vector2.zero : (Vector2)camera.WorldToScreenPoint(target.transform.position);
	}

	static PointerEventData Pointer(int id, PointerEventData.InputButton button, Vector2 position)
	{
		// pressPosition is where Move measures the 10 px drag threshold from, and eligibleForClick
		// starts true so an undisturbed release clicks.
		return new PointerEventData(EventSystem.current) { pointerId = id, button = button, position = position, pressPosition = position, eligibleForClick = true };
	}

	/// <summary>A finger on a phone, else a mouse button, at the point.</summary>
	static void Pointing(Vector2 position, int button, bool held, TouchPhase phase)
	{
		// The polled mouse state always follows the pointer. On a mobile platform the left button
		// is also shown as finger 0.
		Input.mousePosition = position;
		Input.SetMouseButton(button, held);
		if (Application.isMobilePlatform && button == 0)
		{
			// A touch is listed while held and once more in its Ended phase. Any other phase, such
			// as the Canceled used after a release, leaves no touches.
			Input.SetTouches(held || phase == TouchPhase.Ended ? new[] { new Touch { fingerId = 0, position = position, phase = phase } } : new Touch[0]);
		}
	}

	void Click(GameObject target)
	{
		var position = ScreenPoint(target);
		// Id -1 is Unity's left-mouse pointer, and 0 is the first finger on a phone.
		var e = Pointer(Application.isMobilePlatform ? 0 : -1, PointerEventData.InputButton.Left, position);
		// The polled input is set before each Step, so scripts that read Input see the press in
		// the same frame as the pointer events. A click therefore takes two frames: press, then
		// release.
		Pointing(position, 0, true, TouchPhase.Began);
		events.Add(() =>
		{
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerEnterHandler);
			Press(target, e);
		});
		Step();
		Pointing(position, 0, false, TouchPhase.Ended);
		events.Add(() =>
		{
			Release(target, e);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerExitHandler);
		});
		Step();
		// Clears the finger after the release frame without running another frame.
		Pointing(position, 0, false, TouchPhase.Canceled);
	}

	/// <summary>Moves a slider that a pointer could reach: active and interactable, as a click needs.</summary>
	void Slide(Slider slider, float value)
	{
		// An inactive or non-interactable slider keeps its value, but a frame still runs, so the
		// command always advances time.
		if (slider.IsActive() && slider.IsInteractable()) slider.value = value;
		Step();
	}

	void Drag(GameObject target, Vector2 from, Vector2 to, PointerEventData.InputButton button)
	{
		// InputButton counts from 0 (Left), so Right is 1. Mouse pointer ids are −1 − button,
		// giving −1 for left and −2 for right. Only a left drag on a phone uses finger 0.
		int mouse = (int)button;
		var e = Pointer(Application.isMobilePlatform && mouse == 0 ? 0 : -1 - mouse, button, from);
		Pointing(from, mouse, true, TouchPhase.Began);
		events.Add(() => Press(target, e));
		Step();
		// One step per 8 px, with at least 4: a 100 px drag takes ceil(12.5) = 13 move frames, and
		// a 10 px drag still takes 4. The last step lands exactly on to.
		int steps = Mathf.Max(4, Mathf.CeilToInt(Vector2.Distance(from, to) / 8));
		for (int i = 1; i <= steps; i++)
		{
			var position = Vector2.Lerp(from, to, (float)i / steps);
			Pointing(position, mouse, true, TouchPhase.Moved);
			// position is declared inside the loop, so each queued action keeps its own point.
			events.Add(() => Move(e, position));
			Step();
		}
		Pointing(to, mouse, false, TouchPhase.Ended);
		events.Add(() => Release(target, e));
		Step();
		Pointing(to, mouse, false, TouchPhase.Canceled);
	}

	/// <summary>Two fingers: from a0 and b0 to a1 and b1.</summary>
	void Pinch(GameObject target, Vector2 a0, Vector2 b0, Vector2 a1, Vector2 b1)
	{
		// A pinch sets touches only. The mouse state is left as it was, and the fingers use ids 0
		// and 1.
		var a = Pointer(0, PointerEventData.InputButton.Left, a0);
		var b = Pointer(1, PointerEventData.InputButton.Left, b0);
		Input.SetTouches(new Touch { fingerId = 0, position = a0, phase = TouchPhase.Began }, new Touch { fingerId = 1, position = b0, phase = TouchPhase.Began });
		events.Add(() => { Press(target, a); Press(target, b); });
		Step();
		// The step count comes from the longer of the two finger paths, so both fingers finish
		// together on the same frame.
		int steps = Mathf.Max(4, Mathf.CeilToInt(Mathf.Max(Vector2.Distance(a0, a1), Vector2.Distance(b0, b1)) / 8));
		for (int i = 1; i <= steps; i++)
		{
			var pa = Vector2.Lerp(a0, a1, (float)i / steps);
			var pb = Vector2.Lerp(b0, b1, (float)i / steps);
			Input.SetTouches(new Touch { fingerId = 0, position = pa, phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = pb, phase = TouchPhase.Moved });
			events.Add(() => { Move(a, pa); Move(b, pb); });
			Step();
		}
		Input.SetTouches(new Touch { fingerId = 0, position = a1, phase = TouchPhase.Ended }, new Touch { fingerId = 1, position = b1, phase = TouchPhase.Ended });
		// Finger 1 is released before finger 0, both in the same frame.
		events.Add(() => { Release(target, b); Release(target, a); });
		Step();
		// No arguments leaves the touch list empty after the release frame.
		Input.SetTouches();
	}

	// As Unity's input module: the press goes to the first handler up from the target (else its click
	// handler), a drag begins once the pointer has moved 10 px, taking the press from an object that is
	// not the drag handler, and a release on the pressed object is a click.
	static void Press(GameObject target, PointerEventData e)
	{
		// ExecuteHierarchy returns the object that took pointerDown, or null. Only then does the
		// press fall back to the nearest click handler above the target.
		e.pointerPress = ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
		// The drag handler is found up the hierarchy independently of the press target and is told
		// a drag may start.
		e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
		if (e.pointerDrag != null) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.initializePotentialDrag);
	}

	static void Move(PointerEventData e, Vector2 position)
	{
		// The delta is taken from the previous sample, not from the press point.
		e.delta = position - e.position;
		e.position = position;
		if (e.pointerDrag == null) return;
		// A squared distance of 100 means 10 px from the press point: from (0, 0), a move to (6,
		// 8) gives 36 + 64 = 100 and begins the drag.
		if (!e.dragging && (position - e.pressPosition).sqrMagnitude >= 100)
		{
			e.dragging = true;
			ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
		}
		if (!e.dragging) return;
		// When a different object holds the press, that object gets pointer-up. The click is then
		// cancelled, so dragging a list never clicks the button it started on.
		if (e.pointerPress != e.pointerDrag)
		{
			ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
			e.eligibleForClick = false;
			e.pointerPress = null;
		}
		ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
	}

	static void Release(GameObject target, PointerEventData e)
	{
		ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
		// The click fires only if the press was not taken by a drag and the pressed object is
		// still the click handler above the target.
		if (e.eligibleForClick && e.pointerPress != null && e.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
			ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerClickHandler);
		e.eligibleForClick = false;
		e.pointerPress = null;
		// End drag is sent only when the threshold was crossed. dragging is then reset so the same
		// event data can be pressed again.
		if (e.pointerDrag != null && e.dragging) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
		e.dragging = false;
	}

	void Key(string name)
	{
		// A trailing + or - picks the axis sign: "Horizontal-" holds Horizontal at −1, while
		// "Jump" and "Jump+" use 1. The button is held one frame and released the next.
		string button = name.TrimEnd('+', '-');
		Input.SetButton(button, true, name.EndsWith("-") ? -1 : 1);
		Step();
		Input.SetButton(button, false);
		Step();
	}

	void Scroll(float delta, Vector2 position)
	{
		Input.mousePosition = position;
		Input.mouseScrollDelta = new Vector2(0, delta);
		// The polled delta keeps the given sign, while the IMGUI event carries the opposite sign
		// on y.
		Event.current = new Event { type = EventType.ScrollWheel, delta = new Vector2(0, -delta), mousePosition = position };
		events.Add(() =>
		{
			var e = Pointer(-1, PointerEventData.InputButton.Left, position);
			e.scrollDelta = new Vector2(0, delta);
			var hits = new List<RaycastResult>();
			// Only the topmost raycast hit is scrolled, and the event bubbles up from it. Without
			// an EventSystem there are no hits and nothing is scrolled.
			if (EventSystem.current != null) EventSystem.current.RaycastAll(e, hits);
			if (hits.Count > 0) ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, e, ExecuteEvents.scrollHandler);
		});
		Step();
	}

	// Looking at the scenes.

	void Tree()
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			var scene = SceneManager.GetSceneAt(i);
			// Lists every loaded scene in order and marks the one SceneManager reports as active.
			Engine.Print("Scene " + scene.name + (scene == SceneManager.GetActiveScene() ? " (active)" : ""));
			foreach (var root in scene.GetRootGameObjects()) Tree(root.transform, 1);
		}
	}

	static void Tree(Transform t, int depth)
	{
		// Skipping an inactive object also skips its subtree, so only objects active in the
		// hierarchy are printed, indented two spaces per level.
		if (!t.gameObject.activeSelf) return;
		Engine.Print(new string(' ', depth * 2) + t.name);
		for (int i = 0; i < t.childCount; i++) Tree(t.GetChild(i), depth + 1);
	}

	void Inspect(string name)
	{
		// Unlike click, this search includes inactive objects and takes the first match in All's
		// scene and depth-first order.
		var go = All().FirstOrDefault(g => g.name == name);
		if (go == null) throw new HostException("No object named " + name);
		Engine.Print(go.name + (go.activeInHierarchy ? "" : " (inactive)") + " in " + go.scene.name + ", screen " + Show(ScreenPoint(go)));
		foreach (var c in go.GetComponents<Component>())
		{
			Engine.Print("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
			var shown = new HashSet<string>();
			// Walks from the concrete type toward its bases and stops at Unity's own base classes
			// so their members are not listed. Every component reaches Component eventually, so
			// the loop always ends.
			for (var type = c.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(UIBehaviour); type = type.BaseType)
			{
				foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (shown.Add(f.Name)) Engine.Print("    " + f.Name + " = " + Show(f.GetValue(c)));
				foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					// Write-only properties, indexers and matrices are skipped, as are names
					// already printed.
					if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.PropertyType == typeof(Matrix4x4) || !shown.Add(p.Name)) continue;
					object value;
					// Reflection wraps a getter's exception in TargetInvocationException, so a
					// property that throws is left out rather than ending the listing.
					try { value = p.GetValue(c); } catch (TargetInvocationException) { continue; }
					Engine.Print("    " + p.Name + " = " + Show(value));
				}
			}
		}
	}

	static string Show(object value)
	{
		// Case order matters. Unity objects and strings are matched before IEnumerable, so a
		// Transform prints its name instead of its children and a string is not listed as
		// characters.
		switch (value)
		{
			case null: return "null";
			// Unity's == reports a destroyed object as null, so a reference that is no longer
			// valid is labelled instead of read.
			case Object o: return o == null ? "null (destroyed)" : o.name;
			case string s: return "\"" + s + "\"";
			// At most three decimals: 1.23456 prints "1.235" and 2 prints "2".
			case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
			case Vector2 v: return "(" + Show(v.x) + ", " + Show(v.y) + ")";
			case Vector3 v: return "(" + Show(v.x) + ", " + Show(v.y) + ", " + Show(v.z) + ")";
			case UnityEngine.Events.UnityEventBase e: return e.ListenerCount + " listeners";
			case IDictionary d: return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Show(k) + ": " + Show(d[k]))) + "}";
			// Only the first 12 items of a sequence are shown.
			case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Take(12).Select(Show)) + "]";
			default: return value.ToString();
		}
	}
}
