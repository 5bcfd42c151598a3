// Stand-in for the Unity engine: the high-level networking as one host, where the server and the
// local client are one process. A command runs on the server at once; a SyncVar hook is called with
// the new value when its field has changed by the end of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking {
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute {
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute {
	}

	public class NetworkBehaviour : MonoBehaviour {
		[NonSerialized] readonly Dictionary<FieldInfo, object> synced = new Dictionary<FieldInfo, object>();

		public bool isServer { get; private set; }
		public bool isLocalPlayer { get; private set; }

		public virtual void OnStartLocalPlayer() {
		}

		internal override void AfterFrame() {
			foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				string hook = f.GetCustomAttribute<SyncVarAttribute>()?.hook;
				if (hook == null) continue;
				object value = f.GetValue(this);
				if (synced.TryGetValue(f, out object old) && !Equals(old, value)) Engine.Call(this, hook, value);
				synced[f] = value;
			}
		}

		// Host side: spawns a player's object on this host, the local player's or a remote client's.
		public static GameObject SpawnPlayer(GameObject prefab, bool local) {
			var player = (GameObject)Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
			foreach (NetworkBehaviour b in player.Tree().SelectMany(o => o.components.OfType<NetworkBehaviour>())) {
				b.isServer = true;
				b.isLocalPlayer = local;
				b.AfterFrame();
				if (local) b.OnStartLocalPlayer();
			}
			return player;
		}
	}
}
