// Stand-in for the Unity engine (UnityEngine): scene objects, components, time, input and plain box
// physics, with the host's part, Host, that runs frames. Unity is a whole engine and is not rebuilt
// here; only what the game, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;
		internal Object Copy() => (Object)MemberwiseClone();
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent);
		public static void Destroy(GameObject obj, float t) => Host.destroys.Add((obj, Host.gameTime + t));
		public static T[] FindObjectsOfType<T>() => Host.Live().SelectMany(g => g.GetComponents<T>()).ToArray();
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public int layer;
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; private set; }

		/// <summary>A Transform first; a RectTransform among types takes its place.</summary>
		public GameObject(string name, params Type[] types) {
			this.name = name;
			Host.objects.Add(this);
			foreach (var type in types.Prepend(typeof(Transform))) AddComponent(type);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => activeSelf = value;
		public bool CompareTag(string value) => tag == value;
		public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
		internal IEnumerable<T> GetComponents<T>() => components.OfType<T>();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			if (component is Transform t) {
				components.Remove(transform);
				transform = t;
			}
			components.Add(component);
			if (activeInHierarchy) Host.Send(component, "Awake");
			return component;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Host.Tree(gameObject).SelectMany(g => g.GetComponents<T>()).ToArray();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		public void StartCoroutine(IEnumerator routine) => Host.Run(gameObject, routine);
	}

	/// <summary>A pose kept local to its parent; children are ordered.</summary>
	public class Transform : Component {
		private Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>Setting it keeps the world pose.</summary>
		public Transform parent {
			get => _parent;
			set {
				var p = position;
				var r = rotation;
				SetParent(value);
				position = p;
				rotation = r;
			}
		}

		internal void SetParent(Transform value) {
			_parent?.children.Remove(this);
			_parent = value;
			value?.children.Add(this);
		}

		public Vector3 position {
			get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
			set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
		}

		public Quaternion rotation {
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 forward {
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetSiblingIndex(int index) {
			_parent.children.Remove(this);
			_parent.children.Insert(index, this);
		}
	}

	public class RectTransform : Transform {
	}

	public static class Time {
		public static float timeScale = 1;
		public static float realtimeSinceStartup => (float)Host.realTime;
		public static float unscaledDeltaTime => Host.frameTime;
		public static float deltaTime => Host.frameTime * timeScale;
	}

	/// <summary>The host's tap shows as mouse button 0 for one frame; there are no touches.</summary>
	public static class Input {
		internal static bool tapped;
		public static Touch[] touches => new Touch[0];
		public static bool GetMouseButtonDown(int button) => tapped && button == 0;
	}

	public struct Touch {
		public TouchPhase phase;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public class Camera : Behaviour {
		public float fieldOfView = 60;
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
	}

	public class Animator : Behaviour {
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
	}

	[Flags]
	public enum RigidbodyConstraints {
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotation = 112
	}

	/// <summary>Falls with gravity and moves by its velocity, but on frozen axes.</summary>
	public class Rigidbody : Component {
		public Vector3 velocity;
		public RigidbodyConstraints constraints;
	}

	/// <summary>An axis-aligned box at its transform; with no Rigidbody on its object it is static.</summary>
	public class Collider : Component {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public bool isTrigger;
		internal Vector3 min => transform.position + center - size / 2;
		internal Vector3 max => transform.position + center + size / 2;
	}

	public class Collision {
		public GameObject gameObject { get; internal set; }
	}

	public static class Physics {
		/// <summary>The colliders of layerMask whose box is within radius, in scene order.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
			Object.FindObjectsOfType<Collider>().Where(c => (layerMask >> c.gameObject.layer & 1) == 1 &&
				Vector3.Distance(position, Host.Clamp(position, c.min, c.max)) <= radius).ToArray();
	}

	public class ParticleSystem : Component {
	}

	public class SkinnedMeshRenderer : Component {
		public Material material;
		public Material sharedMaterial => material;
	}

	public class Material : Object {
		public Color color = Color.white;
		public Material() { }
		public Material(Material source) {
			name = source.name;
			color = source.color;
		}
	}

	public class Sprite : Object {
	}

	public class WaitForSecondsRealtime {
		public readonly float seconds;
		public WaitForSecondsRealtime(float time) => seconds = time;
	}

	public class SerializeField : Attribute {
	}

	public class PropertyAttribute : Attribute {
	}

	public class RangeAttribute : PropertyAttribute {
		public RangeAttribute(float min, float max) { }
	}
}
