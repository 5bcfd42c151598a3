// Stand-in for the Unity engine: the low-level NetworkTransport, over UDP on this machine.
// A packet is: kind, the receiving connection's id, the sending connection's id, the channel, the data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace UnityEngine.Networking {
	public enum QosType { Unreliable, Reliable, ReliableSequenced }

	public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }

	public class ConnectionConfig {
		byte channels;

		// Channels are kept as ids only: every packet goes out the same way.
		public byte AddChannel(QosType value) => channels++;
	}

	public class HostTopology {
		/// <summary>
		/// Both arguments are ignored in this stub, so a host accepts any number of connections,
		/// unlike Unity, where maxDefaultConnections caps them.
		/// </summary>
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections) {
		}
	}

	public static class NetworkTransport {
		const byte ConnectKind = 0, AcceptKind = 1, DataKind = 2, DisconnectKind = 3;

		class Connection {
			public EndPoint remote;
			public int peerId;
		}

		class Host {
			public Socket socket;
			public readonly List<Connection> connections = new List<Connection>();
		}

		static readonly List<Host> hosts = new List<Host>();
		static readonly Queue<(NetworkEventType type, int host, int connection, int channel, byte[] data)> events =
			new Queue<(NetworkEventType, int, int, int, byte[])>();
		static PosixSignalRegistration[] stops;

		public static void Init() {
			if (stops != null) return;
			// A process that ends, or is stopped, tells its peers.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Shutdown();
			stops = new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM }.Select(s => PosixSignalRegistration.Create(s, c => Shutdown())).ToArray();
		}

		public static int AddHost(HostTopology topology, int port, string ip = null) {
			var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// A null ip binds to loopback only in this stub, unlike Unity, where a null ip binds
			// to all interfaces.
			socket.Bind(new IPEndPoint(ip == null ? IPAddress.Loopback : IPAddress.Parse(ip), port));
			return AddHost(socket);
		}

		// No browser client runs here, so a websocket host needs no socket.
		public static int AddWebsocketHost(HostTopology topology, int port, string ip) => AddHost((Socket)null);

		static int AddHost(Socket socket) {
			lock (hosts) {
				hosts.Add(new Host { socket = socket });
				return hosts.Count - 1;
			}
		}

		// Returns at once; both ends get a ConnectEvent when the peer answers.
		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error) {
			lock (hosts) {
				int id = Open(hosts[hostId], new IPEndPoint(IPAddress.Parse(address), port), 0);
				error = Post(hostId, id, ConnectKind, 0, new byte[0], 0) ? (byte)0 : (byte)11;
				return id;
			}
		}

		static int Open(Host host, EndPoint remote, int peerId) {
			host.connections.Add(new Connection { remote = remote, peerId = peerId });
			return host.connections.Count;
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error) {
			lock (hosts) {
				bool sent = Post(hostId, connectionId, DataKind, channelId, buffer, size);
				error = sent ? (byte)0 : (byte)2;
				return sent;
			}
		}

		static bool Post(int hostId, int connectionId, byte kind, int channelId, byte[] buffer, int size) {
			Socket socket = hosts[hostId].socket;
			if (socket == null || connectionId < 1 || connectionId > hosts[hostId].connections.Count) return false;
			Connection c = hosts[hostId].connections[connectionId - 1];
			if (c.remote == null) return false;
			var packet = new byte[10 + size];
			packet[0] = kind;
			BitConverter.GetBytes(c.peerId).CopyTo(packet, 1);
			BitConverter.GetBytes(connectionId).CopyTo(packet, 5);
			packet[9] = (byte)channelId;
			Array.Copy(buffer, 0, packet, 10, size);
			try {
				socket.SendTo(packet, c.remote);
				return true;
			} catch (SocketException) {
				return false;
			}
		}

		// One waiting event of any host of this process, else Nothing.
		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error) {
			lock (hosts) {
				for (int h = 0; h < hosts.Count; h++) {
					while (hosts[h].socket != null && hosts[h].socket.Available > 0) Read(h);
				}
				hostId = connectionId = channelId = receivedSize = 0;
				error = 0;
				if (events.Count == 0) return NetworkEventType.Nothing;
				var e = events.Dequeue();
				hostId = e.host;
				connectionId = e.connection;
				channelId = e.channel;
				receivedSize = e.data.Length;
				// A message longer than bufferSize is cut to fit here with error 0 while
				// receivedSize still gives its full length, unlike Unity, which reports a
				// MessageToLong error.
				Array.Copy(e.data, buffer, Math.Min(bufferSize, e.data.Length));
				return e.type;
			}
		}

		static void Read(int hostId) {
			Host host = hosts[hostId];
			var packet = new byte[65536];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			int length;
			try {
				length = host.socket.ReceiveFrom(packet, ref from);
			} catch (SocketException) {
				return;
			}
			if (length < 10) return;
			int to = BitConverter.ToInt32(packet, 1), peer = BitConverter.ToInt32(packet, 5);
			if (packet[0] == ConnectKind) {
				to = Open(host, from, peer);
				Post(hostId, to, AcceptKind, 0, new byte[0], 0);
			} else if (to < 1 || to > host.connections.Count) {
				return;
			} else if (packet[0] == AcceptKind) {
				host.connections[to - 1].peerId = peer;
			} else if (packet[0] == DisconnectKind) {
				host.connections[to - 1].remote = null;
			}
			var type = packet[0] == DataKind ? NetworkEventType.DataEvent
				: packet[0] == DisconnectKind ? NetworkEventType.DisconnectEvent : NetworkEventType.ConnectEvent;
			events.Enqueue((type, hostId, to, packet[9], packet.Skip(10).Take(length - 10).ToArray()));
		}

		// Ends a connection; its other end gets a DisconnectEvent.
		public static bool Disconnect(int hostId, int connectionId, out byte error) {
			lock (hosts) {
				bool sent = Post(hostId, connectionId, DisconnectKind, 0, new byte[0], 0);
				error = sent ? (byte)0 : (byte)2;
				if (sent) hosts[hostId].connections[connectionId - 1].remote = null;
				return sent;
			}
		}

		// Tells every peer that this end is gone, then closes the sockets.
		public static void Shutdown() {
			lock (hosts) {
				for (int h = 0; h < hosts.Count; h++) {
					for (int c = 1; c <= hosts[h].connections.Count; c++) Disconnect(h, c, out byte error);
					hosts[h].socket?.Close();
				}
				hosts.Clear();
				events.Clear();
			}
		}
	}
}
