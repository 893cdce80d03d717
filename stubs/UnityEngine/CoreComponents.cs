// Stand-in for Unity's built-in components: an orthographic Camera, Renderer and Material, Shader ids,
// Animator (keeps its parameters and state), audio (prints what plays), and 2D colliders for
// Physics2D.OverlapPointAll.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float nearClipPlane = 0.3f;

		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}
		public float aspect { get { return (float)Screen.width / Mathf.Max(1, Screen.height); } }
		/// <summary>Camera space looks down -z, as in Unity.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}
		/// <summary>
		/// Always projects orthographically, as if the camera were set to orthographic in Unity.
		/// ScreenToWorldPoint and ScreenPointToRay do the same, so every ray here points along
		/// transform.forward, whereas a Unity perspective camera spreads rays out from its
		/// position.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1) * 0.5f * Screen.width, (local.y / orthographicSize + 1) * 0.5f * Screen.height, local.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x / Screen.width * 2 - 1) * orthographicSize * aspect, (position.y / Screen.height * 2 - 1) * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward); }
	}

	public partial class Renderer : Component
	{
		public Material sharedMaterial;
		/// <summary>A unit cube around the transform, scaled by it.</summary>
		public Bounds bounds
		{
			// Rotation is left out here, whereas Unity's bounds enclose the mesh as it is rotated
			// in the world.
			get { var s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); }
		}
	}
	public partial class MeshRenderer : Renderer { }

	public partial class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
			return id;
		}
		/// <summary>
		/// Any name gives a new Shader here, never null, while Unity's Shader.Find returns null for
		/// a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public partial class Material : Object
	{
		public Shader shader;
		/// <summary>The stand-in's own: the float properties set on it, by id.</summary>
		public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		public Material(Shader shader) { this.shader = shader; }
		public void SetFloat(int id, float value) { floats[id] = value; }
	}

	public partial class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; set; }
		public int shortNameHash { get; set; }
		public float normalizedTime { get; set; }
		public float length { get; set; }
	}

	public partial class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		/// <summary>The stand-in's own: the parameters set on it, by name.</summary>
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		/// <summary>The stand-in's own: the triggers it received, in order.</summary>
		public readonly List<string> triggers = new List<string>();
		AnimatorStateInfo state = new AnimatorStateInfo { fullPathHash = StringToHash("Idle"), shortNameHash = StringToHash("Idle"), length = 1 };

		public static int StringToHash(string name)
		{
			unchecked { int h = (int)2166136261; foreach (var c in name) h = (h ^ c) * 16777619; return h; }
		}
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v is bool b && b; }
		public void SetTrigger(string name) { parameters[name] = true; triggers.Add(name); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// The state changes at once and the layer is ignored. normalizedTime and length then
			// never move on, unlike Unity, where the current state plays forward as the Animator
			// updates.
			state.fullPathHash = state.shortNameHash = stateNameHash;
			if (!float.IsNegativeInfinity(normalizedTime)) state.normalizedTime = normalizedTime;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
	}

	public partial class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / Mathf.Max(1, frequency) };
		}
	}

	/// <summary>Plays nothing: it prints each sound it is asked to play.</summary>
	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		bool playing;
		float startedAt;

		/// <summary>
		/// With no clip this stays true once Play is called, while a Unity AudioSource with no clip
		/// plays nothing.
		/// </summary>
		public bool isPlaying { get { return playing && (loop || clip == null || Time.realtimeSinceStartup < startedAt + clip.length); } }
		public void Play() { PlayDelayed(0); }
		public void PlayDelayed(float delay)
		{
			playing = true;
			startedAt = Time.realtimeSinceStartup + delay;
			Engine.Print("Audio " + name + ": " + (clip == null ? "nothing" : clip.name) + (loop ? " looping" : "") + (delay > 0 ? " after " + delay + "s" : "") + " at volume " + volume.ToString("0.##"));
		}
		public void PlayOneShot(AudioClip clip, float volumeScale = 1)
		{
			Engine.Print("Audio " + name + ": " + (clip == null ? "nothing" : clip.name) + " once at volume " + (volume * volumeScale).ToString("0.##"));
		}
	}

	public partial class AudioListener : Behaviour { }

	public abstract partial class Collider2D : Behaviour
	{
		public Vector2 offset;
		public abstract bool OverlapPoint(Vector2 point);
	}
	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public override bool OverlapPoint(Vector2 point)
		{
			var p = (Vector2)transform.InverseTransformPoint(point) - offset;
			return Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2;
		}
	}

	public static partial class Physics2D
	{
		public const int DefaultRaycastLayers = -5;
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point)).ToArray();
		}
	}
}
