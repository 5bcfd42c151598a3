/*
 * Starts the built program as separate dotnet processes, a server and named clients given keys to
 * hold, and checks what each side sees, either through this process acting as a client or by
 * reading the other processes' standard output. It covers joins, relayed positions, turning and
 * scores, players leaving, a full match with unnamed connections, the message binder that guards
 * deserialization and the transport self-check run through Program.Main.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

public class NetworkTests {
	/// <summary>
	/// Runs example.dll from the test binaries' folder through dotnet, with standard output
	/// redirected so a test can read the lines the process prints.
	/// </summary>
	static Process Start(params string[] args) {
		var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
		foreach (string arg in args) info.ArgumentList.Add(arg);
		return Process.Start(info);
	}

	/// <summary>
	/// An avatar is the parent of the TextMesh label showing that name; this gives null when no
	/// label matches.
	/// </summary>
	static Transform Avatar(string name) =>
		Object.FindObjectsOfType<TextMesh>().FirstOrDefault(label => label.text == name)?.transform.parent;

	// The test process is Alice's client; the server and Bob's client run as processes of their own.
	[Fact]
	public void ServerRelaysJoinsPositionsFacingScoresAndLeaves() {
		Process server = Start("server"), bob = null, carol = null;
		var bobSees = new List<string>();
		try {
			// Waits for the server's first line, so clients connect only after it reports its
			// port.
			Assert.Equal("server on port 6789", server.StandardOutput.ReadLine());
			Program.Client("Alice").Connect();
			Program.Run(0.5f);
			// Bob's arguments name keys for his client; the checks below expect his avatar to move
			// right and turn.
			bob = Start("client", "Bob", "D", "LeftArrow");
			// Lines arrive on another thread, so every use of bobSees locks it; a null line at the
			// end of the stream is kept as an empty string.
			bob.OutputDataReceived += (sender, e) => { lock (bobSees) bobSees.Add(e.Data ?? ""); };
			bob.BeginOutputReadLine();
			bool turned = false;
			// Alice's game runs at a player's 60 frames a second.
			Program.Run(3, () => turned |= Avatar("Bob")?.rotation.eulerAngles.z is > 5 and < 355, 16);
			Assert.Equal(new[] { "Alice", "Bob" }, Object.FindObjectsOfType<TextMesh>().Select(label => label.text).OrderBy(n => n));
			Assert.Null(GameObject.Find("NameAsker"));
			Assert.True(Avatar("Bob").position.x > 5);
			Assert.True(turned);
			// Bob's saber hit Alice as he spawned on her: his score comes through as a longer saber.
			Assert.True(Avatar("Bob").GetComponentInChildren<GenericLightsaberScript>().transform.localScale.y > 1.2f);
			// Bob's own output shows that the server relayed Alice's position to him.
			lock (bobSees) Assert.Contains(bobSees, line => line.StartsWith("players:") && line.Contains("Alice at"));

			// Carol joins, then stops her client: Alice drops her within a second.
			(carol = Start("client", "Carol")).BeginOutputReadLine();
			// Runs for up to three seconds; the last argument is the condition the run waits for.
			Program.Run(3, null, 16, () => Avatar("Carol") != null);
			Assert.NotNull(Avatar("Carol"));
			// Stops Carol's process with SIGTERM through the kill command, which needs a Unix-like
			// system.
			Process.Start("kill", $"-TERM {carol.Id}").WaitForExit();
			Program.Run(1, null, 16, () => Avatar("Carol") == null);
			Assert.Null(Avatar("Carol"));

			// Taking this process off the network drops Alice; then Bob's latest players line is
			// polled for up to five seconds until Alice leaves it.
			NetworkTransport.Shutdown();
			var clock = Stopwatch.StartNew();
			Func<string> last = () => { lock (bobSees) return bobSees.LastOrDefault(line => line.StartsWith("players:")); };
			while (clock.Elapsed.TotalSeconds < 5 && last().Contains("Alice")) System.Threading.Thread.Sleep(100);
			Assert.DoesNotContain("Alice", last());
			Assert.Contains("Bob at", last());
		} finally {
			server.Kill();
			bob?.Kill();
			carol?.Kill();
			NetworkTransport.Shutdown();
		}
	}

	// A full match: nine more connections, not named yet, stand between Alice and Bob in the server's
	// list, and the relayed positions outgrow 1024 bytes. Alice still sees Bob move.
	[Fact]
	public void ClientFollowsAPlayerPastOnesNotSpawnedYetInAFullMatch() {
		Process server = Start("server"), alice = null, bob = null;
		try {
			Assert.Equal("server on port 6789", server.StandardOutput.ReadLine());
			alice = Start("client", "Alice");
			var clock = Stopwatch.StartNew();
			bool AliceSees(Func<string, bool> wanted) {
				// One clock serves both calls, so the time limit covers all reading of Alice's
				// output together; it is checked only between lines.
				for (string line; (line = alice.StandardOutput.ReadLine()) != null && clock.Elapsed.TotalSeconds < 8;) {
					if (line.StartsWith("players:") && wanted(line)) return true;
				}
				return false;
			}
			Assert.True(AliceSees(line => line.Contains("Alice at")));
			// This process opens nine connections that never send a name, so they sit between
			// Alice and Bob in the server's list.
			NetworkTransport.Init();
			int host = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 10), 0);
			// The error byte of each Connect is not checked.
			for (int i = 0; i < 9; i++) NetworkTransport.Connect(host, "127.0.0.1", 6789, 0, out byte error);
			bob = Start("client", "Bob", "D");
			bob.BeginOutputReadLine(); // read and dropped, so that Bob's log never blocks him
			// Parses Bob's x with the invariant culture so the decimal point reads the same in any
			// locale; the test passes once x is past 5.
			Assert.True(AliceSees(line => Regex.Match(line, @"Bob at \(([-\d.]+),") is { Success: true } m && float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) > 5));
		} finally {
			server.Kill();
			alice?.Kill();
			bob?.Kill();
			NetworkTransport.Shutdown();
		}
	}

	[Fact]
	public void BinderReadsGameMessagesAndRefusesOtherTypes() {
		// Loads MessageBinder from the game's assembly by name and creates it with its
		// parameterless constructor.
		var binder = (SerializationBinder)Activator.CreateInstance(typeof(GameClient).Assembly.GetType("MessageBinder"));
		object RoundTrip(object message) {
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, message);
			stream.Position = 0;
			// Only the reading side uses the binder, so every serialization succeeds and the
			// binder decides what comes back.
			return new BinaryFormatter { Binder = binder }.Deserialize(stream);
		}
		var messages = new object[] {
			new CNN { connectionID = 2, playerName = "Bob" }, new AskPosition(), new Disconnect { connectionID = 2 },
			new UpdateEveryoneElse { playerTransforms = new List<TransformInfo> { new TransformInfo { xPos = 1, zRot = 90, score = 100 } } },
			new AskName { cnnId = 1, otherPlayers = new List<NameAndID> { new NameAndID { connectionID = 2, playerName = "Bob" } } },
			new Name { playerName = "Alice" }
		};
		foreach (object message in messages) Assert.IsType(message.GetType(), RoundTrip(message));
		// Nested lists and their fields must survive the round trip, not only the outer types.
		Assert.Equal(100, ((UpdateEveryoneElse)RoundTrip(messages[3])).playerTransforms[0].score);
		Assert.Equal("Bob", ((AskName)RoundTrip(messages[4])).otherPlayers[0].playerName);
		// Version is serializable but isn't a game message, so the binder must make
		// deserialization throw.
		Assert.Throws<SerializationException>(() => RoundTrip(new Version(1, 2)));
	}

	[Fact]
	public void SocketCheckConnectsToItselfSaysHelloAndHearsTheDisconnect() {
		var output = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is captured and restored in the finally block, even if Main throws.
		Console.SetOut(output);
		try {
			Program.Main(new[] { "transport" });
		} finally {
			Console.SetOut(console);
			NetworkTransport.Shutdown();
		}
		// Splitting on the phrase gives one more piece than it has occurrences, so exactly two
		// connection events are expected.
		Assert.Equal(2, output.ToString().Split("Connection Event Received").Length - 1);
		Assert.Contains("Message Received: HelloServer", output.ToString());
		Assert.Contains("Client disconnected", output.ToString());
	}
}
