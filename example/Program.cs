// The host's part: builds the objects a scene would hold, presses the keys a player would press and
// runs the frames, as the Unity engine would. Usage: dotnet run --project example -- SCENE ARGS...
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program {
	public static int Main(string[] args) {
		string scene = args.FirstOrDefault();
		if (scene == "arena") {
			Arena(typeof(GameClient).Assembly.GetType(args.ElementAtOrDefault(1) ?? "PlayerController", true));
			Hold(args.Skip(2));
			Run(2);
			Transform saber = Object.FindObjectsOfType<GenericLightsaberScript>()[0].transform, player = saber.parent;
			GameObject follower = GameObject.Find("Follower");
			Console.WriteLine($"player at {player.position} facing {player.rotation.eulerAngles.z:F0}");
			Console.WriteLine($"lightsaber {saber.GetComponent<SpriteRenderer>().sprite.name} at {saber.position} length {saber.localScale.y:F2}");
			Console.WriteLine($"follower {follower.GetComponent<SpriteRenderer>().sprite.name} at {follower.transform.position}");
			Console.WriteLine($"camera at {Camera.main.transform.position} size {Camera.main.orthographicSize:F2}");
			Console.WriteLine("HUD " + Object.FindObjectsOfType<Text>()[0].text);
		} else if (scene == "server") {
			Make("GameServer", null, typeof(GameServer));
			Run(0.05f);
			Console.WriteLine("server on port 6789");
			Run(float.PositiveInfinity);
		} else if (scene == "client" && args.Length > 1) {
			GameClient client = Client(args[1]);
			Hold(args.Skip(2));
			client.Connect();
			float next = 0;
			Run(float.PositiveInfinity, () => {
				if (Time.time < next) return;
				next = Time.time + 0.5f;
				Console.WriteLine("players: " + Players() + " | HUD " + Object.FindObjectsOfType<Text>()[0].text);
			});
		} else if (scene == "transport") {
			Transport transport = TransportCheck();
			Run(0.2f);
			transport.Connect();
			Run(0.2f);
			transport.SendSocketMessage();
			Run(0.2f);
			// The player closes the check: the connection's other end hears of it.
			NetworkTransport.Disconnect(Get<int>(transport, "socketID"), Get<int>(transport, "connectionID"), out byte error);
			Run(0.2f);
		} else if (scene == "duel") {
			// About 60 frames a second, as a player's game runs: the duel's speeds are worked out per frame.
			var (local, remote) = Duel();
			Run(0.1f, sleep: 16);
			remote.CmdToggleActive(); // the remote player's Start, as its command arrives
			Report("joined", local, remote);
			Tap(KeyCode.P);
			remote.CmdToggleActive(); // the remote player's P
			Report("both pressed P", local, remote);
			Run(10, () => { Steer(local, remote.lightsaberHolder); Steer(remote, local.lightsaberHolder); }, 16, () => local.hiscore + remote.hiscore > 0);
			Steer(remote, null);
			Report("the sabers met", local, remote);
			if (!local.lightsaberHolder.activeSelf) Tap(KeyCode.P);
			GameObject dummy = GameObject.Find("Dummy");
			int before = local.score;
			Run(10, () => Steer(local, dummy), 16, () => local.score > before);
			Report("local went for the dummy", local, remote);
			foreach (KeyCode key in new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S }) Input.Release(key);
			Tap(KeyCode.K);
			Input.Press(KeyCode.LeftArrow);
			Run(0.25f, sleep: 16);
			Input.Release(KeyCode.LeftArrow);
			Report("K, then LeftArrow held 0.25 s", local, remote);
			Run(1, sleep: 16);
			Report("a second later", local, remote);
			Tap(KeyCode.P);
			Report("P again", local, remote);
		} else {
			Console.WriteLine("usage: arena [PlayerController|ObjectController|CopyofObjectController|PlayerMotor] [KEYS...] | server | client NAME [KEYS...] | transport | duel");
			return 2;
		}
		return 0;
	}

	// Makes an object under parent; see Add for the parts.
	public static GameObject Make(string name, GameObject parent, params object[] parts) {
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent?.transform;
		return Add(go, parts);
	}

	// A Type adds a component; a name and a value set that field or property of the last one added
	// (of the transform before any, or of the object itself). Awake runs once all are set.
	public static GameObject Add(GameObject go, params object[] parts) {
		go.SetActive(false);
		object last = go.transform;
		for (int i = 0; i < parts.Length; i++) {
			if (parts[i] is Type type) {
				last = go.AddComponent(type);
				continue;
			}
			string member = (string)parts[i++];
			foreach (object target in new[] { last, go }) {
				const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo f = target.GetType().GetField(member, all);
				PropertyInfo p = target.GetType().GetProperty(member, all);
				if (f != null) f.SetValue(target, parts[i]);
				else if (p != null) p.SetValue(target, parts[i]);
				else continue;
				break;
			}
		}
		go.SetActive(true);
		return go;
	}

	static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

	public static void Hold(System.Collections.Generic.IEnumerable<string> keys) {
		foreach (string key in keys) Input.Press(Enum.Parse<KeyCode>(key, true));
	}

	// Frames in real time, a short sleep apart, until the time is up or until stops it.
	public static void Run(float seconds, Action eachFrame = null, int sleep = 1, Func<bool> until = null) {
		var clock = Stopwatch.StartNew();
		double last = 0;
		while (clock.Elapsed.TotalSeconds < seconds && !(until?.Invoke() ?? false)) {
			Thread.Sleep(sleep);
			double now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
			eachFrame?.Invoke();
		}
	}

	static Sprite[] Sprites(params string[] names) => names.Select(n => new Sprite { name = n }).ToArray();

	// What every scene holds: the main camera that follows, the HUD and the two walls.
	static (GameObject camera, GameObject vWall, GameObject hWall) Common() {
		Engine.Clear();
		GameObject camera = Make("Main Camera", null, typeof(Camera), typeof(FollowObject));
		Camera.main = camera.GetComponent<Camera>();
		Make("HUD", null, typeof(Text), typeof(ScoreManager));
		return (camera,
			Make("VWall", null, "localPosition", new Vector3(70, 0, 0), "tag", "Wall", typeof(BoxCollider2D)),
			Make("HWall", null, "localPosition", new Vector3(0, 70, 0), "tag", "Wall", typeof(BoxCollider2D)));
	}

	// A player's body with its "lightsaber" child, driven by the given controller.
	static GameObject Fighter(GameObject parent, Type controller, GameObject camera, GameObject follower, GameObject vWall, GameObject hWall) {
		GameObject body = Make("Player", parent, typeof(Rigidbody2D), typeof(CapsuleCollider2D));
		GameObject saber = Make("lightsaber", body, "localPosition", new Vector3(0, 1.5f, 0), typeof(SpriteRenderer),
			typeof(CapsuleCollider2D), "size", new Vector2(0.5f, 2.56f), typeof(GenericLightsaberScript));
		return Add(body, controller, "CameraFollower", camera, "follower", follower, "lightsaber", saber,
			"lightsaberHolder", body, "VWall", vWall, "HWall", hWall);
	}

	// The practice arena: the player with the given controller, a follower and a training dummy in reach.
	public static GameObject Arena(Type controller) {
		var (camera, vWall, hWall) = Common();
		GameObject follower = Make("Follower", null, typeof(Rigidbody2D), typeof(SpriteRenderer));
		Add(follower, typeof(RandomCharacterScript), "ChctrSprRend", follower.GetComponent<SpriteRenderer>(), "ChctrSprites", Sprites("knight", "pilot", "droid"));
		GameObject player = Fighter(null, controller, camera, follower, vWall, hWall);
		GameObject saber = player.GetComponentInChildren<GenericLightsaberScript>().gameObject;
		Add(saber, typeof(RandomLightsaberScript), "lghtSprRend", saber.GetComponent<SpriteRenderer>(), "lghtSprites", Sprites("blue", "green", "red"));
		camera.GetComponent<FollowObject>().setTarget(player.transform);
		Make("Dummy", null, "localPosition", new Vector3(4, 1.5f, 0), typeof(CircleCollider2D), typeof(GenericPlayerManager));
		Input.mousePosition = new Vector3(400, 600, 0);
		return player;
	}

	// The client's scene: the name field, the name asker and GameClient with its two prefabs.
	public static GameClient Client(string playerName) {
		var (camera, vWall, hWall) = Common();
		Make("NameInput", null, typeof(InputField), "text", playerName);
		Make("NameAsker", null);
		GameObject player = GameObject.Prefab("Player");
		GameObject avatar = Fighter(player, typeof(PlayerController), camera, Make("Follower", player, typeof(Rigidbody2D)), vWall, hWall);
		Make("Label", Add(avatar, typeof(PlayerMatchScript)), typeof(TextMesh));
		GameObject other = GameObject.Prefab("OtherPlayer");
		GameObject otherAvatar = Make("Avatar", other, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(GenericPlayerManager));
		GameObject otherSaber = Make("lightsaber", otherAvatar, "localPosition", new Vector3(0, 1.5f, 0),
			typeof(CapsuleCollider2D), "size", new Vector2(0.5f, 2.56f), typeof(GenericLightsaberScript));
		Make("Label", otherAvatar, typeof(TextMesh));
		Add(otherAvatar, typeof(GenericPlayerInterface), "Lightsaber", otherSaber, "Sprite", Make("Sprite", other, typeof(SpriteRenderer)));
		return Make("GameClient", null, typeof(GameClient), "playerPrefab", player, "genericPlayerPrefab", other).GetComponent<GameClient>();
	}

	// Each player on this screen: the name on its label, where its avatar is, its facing and its saber's length.
	public static string Players() => string.Join(" | ", Object.FindObjectsOfType<TextMesh>().Select(label => {
		Transform avatar = label.transform.parent;
		float length = avatar.GetComponentInChildren<GenericLightsaberScript>().transform.localScale.y;
		return $"{label.text} at {avatar.position} facing {avatar.rotation.eulerAngles.z:F0} saber {length:F2}";
	}));

	// The socket check, pointed at this machine.
	public static Transport TransportCheck() {
		Engine.Clear();
		return Make("Transport", null, typeof(Transport), "serverAddress", "127.0.0.1").GetComponent<Transport>();
	}

	// The hosted duel: a dummy, and two players of one prefab, the local one and a remote client's.
	public static (NetworkPlayerController local, NetworkPlayerController remote) Duel() {
		var (camera, vWall, hWall) = Common();
		Make("Dummy", null, "localPosition", new Vector3(0, -10, 0), "tag", "GenericPlayerObject", typeof(CircleCollider2D));
		GameObject player = GameObject.Prefab("NetworkPlayer");
		GameObject follower = Make("Follower", player, typeof(SpriteRenderer));
		GameObject holder = Make("Holder", player, "tag", "Player", typeof(Rigidbody2D), typeof(CapsuleCollider2D), typeof(CircleCollider2D));
		GameObject saber = Make("lightsaber", holder, "localPosition", new Vector3(0, 1.5f, 0), typeof(SpriteRenderer),
			typeof(CapsuleCollider2D), "size", new Vector2(0.5f, 2.56f), "isTrigger", true, typeof(LightsaberTrigger));
		Add(player, typeof(NetworkPlayerController), "follower", follower, "lightsaber", saber, "lightsaberHolder", holder,
			"VWall", vWall, "HWall", hWall, "lightSprites", Sprites("blue", "green", "red"), "charSprites", Sprites("knight", "pilot", "droid"));
		return (NetworkBehaviour.SpawnPlayer(player, true).GetComponent<NetworkPlayerController>(),
			NetworkBehaviour.SpawnPlayer(player, false).GetComponent<NetworkPlayerController>());
	}

	// A key pressed for one frame.
	public static void Tap(KeyCode key) {
		Input.Press(key);
		Run(0.016f, sleep: 16);
		Input.Release(key);
		Run(0.016f, sleep: 16);
	}

	// Moves a player toward the target and aims its saber there: the local one with the keys and the
	// mouse, the remote one as its client's input command arrives. No target stops it.
	static void Steer(NetworkPlayerController player, GameObject target) {
		Vector3 from = player.lightsaberHolder.transform.position, to = target == null ? from : target.transform.position, d = to - from;
		float h = Math.Abs(d.x) < 0.5f ? 0 : Math.Sign(d.x), v = Math.Abs(d.y) < 0.5f ? 0 : Math.Sign(d.y);
		if (player.isLocalPlayer) {
			foreach (var (key, on) in new[] { (KeyCode.D, h > 0), (KeyCode.A, h < 0), (KeyCode.W, v > 0), (KeyCode.S, v < 0) }) {
				if (on) Input.Press(key); else Input.Release(key);
			}
			Input.mousePosition = Camera.main.WorldToScreenPoint(to);
		} else {
			player.CmdInput(v * Time.deltaTime, h * Time.deltaTime, 0, to, from);
		}
	}

	// A few frames on, prints what the screen shows.
	static void Report(string what, params NetworkPlayerController[] players) {
		Run(0.05f, sleep: 16);
		Transform target = Camera.main.GetComponent<FollowObject>().playerTransform;
		Console.WriteLine(what + ":");
		foreach (NetworkPlayerController p in players) {
			Transform holder = p.lightsaberHolder.transform;
			Console.WriteLine($"  {(p.isLocalPlayer ? "local" : "remote")} {(holder.gameObject.activeSelf ? "playing" : "watching")}, score {p.score}, hiscore {p.hiscore}, " +
				$"saber at {holder.position} turned {holder.rotation.eulerAngles.z:F0} length {p.lightsaber.transform.localScale.y:F2}");
		}
		Console.WriteLine($"  camera follows {target.name} at {Camera.main.transform.position} size {Camera.main.orthographicSize:F2}, HUD {Object.FindObjectsOfType<Text>()[0].text}");
	}
}
