// Stand-in for the Unity engine: the frame loop, time, input and the log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	// Host side: what the engine does for one frame.
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		// Awake for every live, active script of the tree that has not had it yet.
		internal static void Wake(GameObject go) {
			foreach (GameObject o in go.Tree().Where(o => !o.prefab && o.activeInHierarchy)) {
				foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().Where(b => !b.awake).ToList()) {
					b.awake = true;
					Call(b, "Awake");
				}
			}
		}

		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			List<MonoBehaviour> scripts() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour b in scripts().Where(b => !b.started)) {
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in scripts()) Call(b, "Update");
			foreach (MonoBehaviour b in scripts()) {
				foreach (var c in b.coroutines.Where(c => c.ready()).ToList()) {
					b.coroutines.Remove(c);
					Run(() => b.Resume(c.routine));
				}
			}
			Physics2D.Step(deltaTime, objects.Where(o => o.activeInHierarchy).ToList());
			foreach (MonoBehaviour b in scripts()) Run(b.AfterFrame);
			Input.EndFrame();
		}

		// Host side: a new, empty scene.
		public static void Clear() {
			objects.Clear();
			Physics2D.Clear();
			Input.Clear();
			Time.time = 0;
		}

		// Calls a script's message method, if it has one, as the engine does.
		internal static void Call(object target, string method, params object[] args) {
			var key = (target.GetType(), method, args.Length);
			if (!methods.TryGetValue(key, out MethodInfo m)) {
				m = methods[key] = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
			}
			if (m != null) Run(() => m.Invoke(target, args));
		}

		// An exception thrown by a script is logged and the loop goes on.
		static void Run(Action action) {
			try {
				action();
			} catch (Exception e) {
				Console.WriteLine(e is TargetInvocationException ? e.InnerException : e);
			}
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum KeyCode { A, D, K, P, S, W, UpArrow, DownArrow, LeftArrow, RightArrow }

	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

		// Set by the host as the player moves the mouse.
		public static Vector3 mousePosition { get; set; }

		// Host side: the player presses or releases a key.
		public static void Press(KeyCode key) {
			if (held.Add(key)) down.Add(key);
		}

		public static void Release(KeyCode key) => held.Remove(key);

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		public static float GetAxis(string axisName) => axisName == "Horizontal"
			? Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow)
			: Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);

		static float Axis(KeyCode key, KeyCode arrow) => held.Contains(key) || held.Contains(arrow) ? 1 : 0;

		internal static void EndFrame() => down.Clear();

		internal static void Clear() {
			held.Clear();
			down.Clear();
		}
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}
}
