// Stand-in for Unity's player loop: lifecycle messages in Unity's order, coroutines and their yield
// instructions, Time, scenes built through registered builders, and AsyncOperation.
// `Engine` itself is the stand-in's own: the host drives it (Step, RegisterScene, LoadScene, Pause).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>The stand-in's own: the frame loop and scene registry the host drives.</summary>
	public static partial class Engine
	{
		internal class SceneData { public string name; public bool loaded = true; public readonly List<GameObject> roots = new List<GameObject>(); }

		static readonly List<SceneData> scenes = new List<SceneData>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		static List<Action> posted = new List<Action>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static SceneData activeScene, building;
		static List<GameObject> built;
		static bool endOfFramePhase;

		/// <summary>Where log lines go (the host prints them; tests may capture them).</summary>
		public static Action<string> Output = Console.WriteLine;
		/// <summary>Exceptions thrown by scripts, logged and kept as Unity would go on after them.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		/// <summary>Runs each frame after Start and before Update, where Unity's input module sends its events.</summary>
		public static Action InputPhase;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		public static void Print(string line) { Output(line); }

		/// <summary>Forgets every scene, object, coroutine and clock value (a fresh player).</summary>
		public static void Reset()
		{
			scenes.Clear(); builders.Clear(); behaviours.Clear(); running.Clear(); operations.Clear(); posted.Clear();
			Exceptions.Clear(); activeScene = building = null; built = null; QuitRequested = false;
			Time.Reset(); Input.Reset(); Event.current = new Event();
			DG.Tweening.DOTween.Reset(); Social.Active = null;
		}

		public static void RegisterScene(string name, Action build) { builders[name] = build; }

		/// <summary>Runs an action at the start of the next frame (asynchronous callbacks).</summary>
		public static void Post(Action action) { posted.Add(action); }

		/// <summary>Loads a registered scene at once (the player's first scene).</summary>
		public static Scene LoadScene(string name)
		{
			var data = Build(name);
			if (activeScene == null) activeScene = data;
			return new Scene(data);
		}

		static SceneData Build(string name)
		{
			if (!builders.ContainsKey(name)) throw new ArgumentException("No scene named " + name);
			var data = new SceneData { name = name };
			scenes.Add(data);
			var outer = building; var outerBuilt = built;
			building = data; built = new List<GameObject>();
			var made = built;
			try { builders[name](); }
			finally { building = outer; built = outerBuilt; }
			// Every object of the scene is awake before any is enabled.
			var awake = made.Where(go => !go.destroyed && go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
			foreach (var mb in awake)
				if (!mb.awoken && !mb.destroyed) { mb.awoken = true; Call(mb, "Awake"); }
			foreach (var mb in awake) Wake(mb);
			return data;
		}

		static void Unload(SceneData data)
		{
			foreach (var root in data.roots.ToArray()) Destroy(root);
			data.loaded = false;
			scenes.Remove(data);
			if (activeScene == data) activeScene = scenes.FirstOrDefault();
		}

		internal static SceneData SceneForNewObjects() { return building ?? activeScene; }
		internal static SceneData Active { get { return activeScene; } set { activeScene = value; } }
		internal static List<SceneData> Scenes { get { return scenes; } }
		internal static SceneData Find(string name) { return scenes.FirstOrDefault(s => s.name == name); }
		internal static IEnumerable<GameObject> RootObjects() { return scenes.SelectMany(s => s.roots).ToArray(); }

		internal static AsyncOperation LoadAsync(string name)
		{
			var op = new AsyncOperation(); op.scene = name; op.startFrame = Time.frameCount;
			operations.Add(op);
			return op;
		}
		internal static AsyncOperation UnloadAsync(SceneData data)
		{
			var op = new AsyncOperation(); op.unload = data; op.startFrame = Time.frameCount;
			if (data == null) op.isDone = true; else operations.Add(op);
			return op;
		}

		internal static void Created(GameObject go)
		{
			if (go.ownScene.data != null) go.ownScene.data.roots.Add(go);
			if (built != null) built.Add(go);
		}
		internal static void RootAdded(GameObject go) { if (go.ownScene.data != null && !go.ownScene.data.roots.Contains(go)) go.ownScene.data.roots.Add(go); }
		internal static void RootRemoved(GameObject go) { if (go.ownScene.data != null) go.ownScene.data.roots.Remove(go); }

		// Lifecycle.

		internal static void Added(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			if (built == null && c.gameObject.activeInHierarchy) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (!mb.destroyed && mb.enabled && !mb.enabledCalled && mb.gameObject.activeInHierarchy) { mb.enabledCalled = true; Call(mb, "OnEnable"); }
		}

		static void WakeObject(GameObject go)
		{
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Wake(mb);
		}

		internal static void ActivationChanged(GameObject go, bool was)
		{
			if (built != null || was == go.activeInHierarchy) return;
			if (go.activeInHierarchy) Activate(go);
			else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			WakeObject(go);
			foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
				mb.StopAllCoroutines();
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) Deactivate(child.gameObject);
		}

		internal static void EnabledChanged(Behaviour b, bool was)
		{
			var mb = b as MonoBehaviour;
			if (mb == null || built != null) return;
			if (mb.isActiveAndEnabled && mb.awoken && !mb.enabledCalled) { mb.enabledCalled = true; Call(mb, "OnEnable"); }
			else if (!mb.isActiveAndEnabled && mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
		}

		internal static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				var parent = go.transform.parent;
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go);
				if (parent == null) RootRemoved(go);
				else parent.children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { Destroy(c.gameObject); return; }
				if (c is MonoBehaviour mb && mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (var c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				if (mb.awoken) Call(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			string key = type.FullName + ":" + name + ":" + parameters;
			if (methods.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
				if (found != null) break;
			}
			return methods[key] = found;
		}

		/// <summary>Sends a message by reflection, private methods too; an exception is logged.</summary>
		internal static void Call(Object target, string name, params object[] args)
		{
			var method = FindMethod(target.GetType(), name, args.Length);
			if (method == null) return;
			try
			{
				var result = method.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine, null);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Print(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		/// <summary>Fills null serialized fields as Unity's loader does.</summary>
		internal static void FillSerializedFields(object target, int depth = 0)
		{
			if (depth > 8) return;
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.GetValue(target) != null) continue;
					var type = f.FieldType;
					if (type == typeof(string)) f.SetValue(target, "");
					else if (type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
					else if (type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
						&& (typeof(UnityEventBase).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute), false))
						&& type.GetConstructor(Type.EmptyTypes) != null)
					{
						var value = Activator.CreateInstance(type);
						FillSerializedFields(value, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		// Coroutines.

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine, methodName = name };
			co.stack.Push(routine);
			owner.coroutines.Add(co);
			running.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.Stop(); return; }
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { LogException(e); co.Stop(); return; }
				if (co.done) return;
				if (!moved) { co.stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = y;
				co.yieldFrame = Time.frameCount;
				co.yieldedAtEnd = endOfFramePhase;
				if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				else if (y is WaitForSecondsRealtime r) co.resumeAt = Time.realtimeSinceStartup + r.waitTime;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			var y = co.wait;
			if (y is WaitForEndOfFrame) return endOfFrame && (Time.frameCount > co.yieldFrame || !co.yieldedAtEnd);
			if (endOfFrame || Time.frameCount <= co.yieldFrame && !(y is Coroutine || y is AsyncOperation)) return false;
			if (y is WaitForSeconds) return Time.time >= co.resumeAt;
			if (y is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= co.resumeAt;
			if (y is Coroutine other) return other.done;
			if (y is AsyncOperation op) return op.isDone;
			if (y is CustomYieldInstruction custom) return !custom.keepWaiting;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			endOfFramePhase = endOfFrame;
			foreach (var co in running.ToArray())
				if (!co.done && Ready(co, endOfFrame)) Advance(co);
			running.RemoveAll(c => c.done);
			endOfFramePhase = false;
		}

		// The frame.

		/// <summary>Runs one frame of the given length in seconds.</summary>
		public static void Step(float seconds)
		{
			Time.Advance(seconds);
			var actions = posted; posted = new List<Action>();
			foreach (var action in actions)
			{
				try { action(); } catch (Exception e) { LogException(e); }
			}
			foreach (var op in operations.ToArray())
			{
				// An operation finishes on the first frame after the one that started it, however
				// large the scene is. In Unity, loading can take several frames.
				if (Time.frameCount <= op.startFrame) continue;
				if (op.unload != null) { Unload(op.unload); op.Complete(); operations.Remove(op); }
				else if (op.allowSceneActivation) { operations.Remove(op); Build(op.scene); op.Complete(); }
				else op.progress = 0.9f;
			}
			foreach (var mb in behaviours.ToArray())
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
			if (InputPhase != null) InputPhase();
			// No FixedUpdate is sent and no physics step runs in a frame here, unlike Unity's
			// player loop.
			Each("Update");
			RunCoroutines(false);
			DG.Tweening.DOTween.Step();
			Each("LateUpdate");
			// Sent once per frame here, followed by a fresh empty Event. Unity calls OnGUI several
			// times a frame, once for each GUI event such as layout, repaint and input.
			Each("OnGUI");
			Event.current = new Event();
			RunCoroutines(true);
			Input.EndFrame();
			Time.frameCount++;
		}

		static void Each(string message)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.started && mb.isActiveAndEnabled) Call(mb, message);
		}

		/// <summary>The application loses (true) or regains (false) focus, as on a phone.</summary>
		public static void Pause(bool paused)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.isActiveAndEnabled) Call(mb, "OnApplicationPause", paused);
		}
	}

	public class YieldInstruction { }
	public class CustomYieldInstruction : IEnumerator
	{
		public virtual bool keepWaiting { get { return false; } }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	/// <summary>
	/// In Unity this class derives from CustomYieldInstruction. Here it is a plain YieldInstruction
	/// that Ready checks itself, so a test for CustomYieldInstruction does not match it.
	/// </summary>
	public sealed class WaitForSecondsRealtime : YieldInstruction { public float waitTime; public WaitForSecondsRealtime(float time) { waitTime = time; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int yieldFrame;
		internal bool yieldedAtEnd;
		internal float resumeAt;
		internal bool done;
		internal void Stop() { done = true; owner.coroutines.Remove(this); }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal string scene;
		internal Engine.SceneData unload;
		internal int startFrame;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation = true;
		/// <summary>
		/// A handler added after Complete has run is never called here. Unity calls such a handler
		/// at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete() { isDone = true; progress = 1; if (completed != null) completed(this); }
	}

	public static partial class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }

		internal static void Advance(float seconds)
		{
			unscaledDeltaTime = seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
			unscaledTime += seconds;
			// This clock moves only by the seconds given to Step, not by wall-clock time as
			// Unity's does.
			realtimeSinceStartup += seconds;
		}
		internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0; timeScale = 1; frameCount = 0; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		internal Engine.SceneData data;
		internal Scene(Engine.SceneData data) { this.data = data; }
		public string name { get { return data == null ? null : data.name; } }
		public bool isLoaded { get { return data != null && data.loaded; } }
		public GameObject[] GetRootGameObjects() { return data == null ? new GameObject[0] : data.roots.Where(r => !r.destroyed).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
		public override bool Equals(object o) { return o is Scene s && s.data == data; }
		public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
	}

	public static partial class SceneManager
	{
		public static int sceneCount { get { return Engine.Scenes.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(Engine.Scenes[index]); }
		public static Scene GetSceneByName(string name) { return new Scene(Engine.Find(name)); }
		public static Scene GetActiveScene() { return new Scene(Engine.Active); }
		public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; Engine.Active = scene.data; return true; }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (mode == LoadSceneMode.Single) foreach (var s in Engine.Scenes.ToArray()) Engine.UnloadAsync(s);
			return Engine.LoadAsync(sceneName);
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.UnloadAsync(Engine.Find(sceneName)); }
	}
}
