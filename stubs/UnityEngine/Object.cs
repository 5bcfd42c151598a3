// Stand-in for the Unity engine: objects, components, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }

		// A deep copy of the whole hierarchy; references that point inside the original point into the copy.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<Object, Object>();
			GameObject copy = Copy((GameObject)original, null, map);
			foreach (var pair in map.Where(p => p.Key is Component)) {
				for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						// Every field not marked NonSerialized is copied, private ones included,
						// unlike Unity, which copies only serialized fields and leaves the rest at
						// their defaults.
						if (f.IsNotSerialized) continue;
						object value = f.GetValue(pair.Key);
						f.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object inCopy) ? inCopy : value);
					}
				}
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Engine.Wake(copy);
			return copy;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(original.name) { tag = original.tag };
			copy.SetActive(original.activeSelf);
			copy.transform.parent = parent;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component c in original.components.Skip(1)) {
				map[c] = copy.Add(c.GetType());
			}
			foreach (Transform child in original.transform.children) {
				Copy(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		// The scripts destroy whole objects only.
		public static void Destroy(Object obj) {
			// Removal is immediate in this stub, unlike Unity, which destroys the object only
			// after the current frame's updates.
			var go = (GameObject)obj;
			foreach (GameObject o in go.Tree()) Engine.objects.Remove(o);
			go.transform.parent = null;
		}

		// Host side: the live components of a type.
		public static T[] FindObjectsOfType<T>() where T : Component =>
			Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool prefab;

		public string tag { get; set; } = "Untagged";
		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = (Transform)Add(typeof(Transform));
			Engine.objects.Add(this);
		}

		// Host side: an object kept out of the scene until Instantiate makes a live copy.
		public static GameObject Prefab(string name) {
			var go = new GameObject(name);
			go.MakePrefab();
			return go;
		}

		internal void MakePrefab() {
			foreach (GameObject o in Tree()) {
				o.prefab = true;
				Engine.objects.Remove(o);
			}
		}

		internal IEnumerable<GameObject> Tree() =>
			new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));

		internal Component Add(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type type) {
			Component c = Add(type);
			Engine.Wake(this);
			return c;
		}

		public void SetActive(bool value) {
			activeSelf = value;
			if (value) Engine.Wake(this);
		}

		public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

		// This object first, then its children.
		public T GetComponentInChildren<T>() where T : class =>
			Tree().Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

		/// <summary>
		/// Only the plain name is matched here, unlike Unity, where a name containing slashes is
		/// searched as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) =>
			Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
	}

	public class Component : Object {
		[field: NonSerialized]
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awake, started;
		[NonSerialized] internal List<(IEnumerator routine, Func<bool> ready)> coroutines = new List<(IEnumerator, Func<bool>)>();

		// Runs the routine at once up to its first yield.
		public void StartCoroutine(IEnumerator routine) => Resume(routine);

		internal void Resume(IEnumerator routine) {
			if (!routine.MoveNext()) return;
			Func<bool> ready = () => true;
			if (routine.Current is WaitForSeconds wait) {
				float at = Time.time + wait.seconds;
				ready = () => Time.time >= at;
			} else if (routine.Current is WaitUntil until) {
				ready = until.predicate;
			}
			coroutines.Add((routine, ready));
		}

		internal virtual void AfterFrame() {
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitUntil {
		internal readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	public class Transform : Component {
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent {
			get => parentTransform;
			// Setting the parent keeps localPosition and localRotation, so the world position
			// changes, unlike Unity, where assigning parent keeps the world position and rotation.
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				if (value != null && value.gameObject.prefab) gameObject.MakePrefab();
			}
		}

		// World values, built from the parent's.
		public Vector3 position {
			// The parent's scale is ignored in this stub, unlike Unity, where it scales
			// localPosition.
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}

		public Quaternion rotation {
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public void Translate(float x, float y, float z) => position = position + rotation * new Vector3(x, y, z);
	}
}
