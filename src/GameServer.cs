/*
 * Server side of the session: Start opens a UDP host and a WebSocket host on port 6789, and Update
 * drains all transport events each frame. A connect registers a client and sends it AskName, a
 * Name reply stores its name and broadcasts CNN, and a disconnect removes it and broadcasts
 * Disconnect. Whenever more than 0.016 s have passed, all clients are sent AskPosition; each
 * TransformInfo reply updates that client's record and triggers a broadcast of every client's
 * position. The clients list is the state all handlers share.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


/// <summary>
/// Server record for one connection; hostID keeps the host (UDP or WebSocket) the connection
/// arrived on, so replies go back through the same host.
/// </summary>
class GameServerClient {
    public int hostID;
    public int connectionID;
    public string playerName;
    public Vector3 position;
    public Vector3 rotation;
    public float score;
}


public class GameServer : MonoBehaviour {
    private const int MAX_CONNECTION = 20;

    private int port = 6789;

    private int hostID;
    private int webHostID;
    private int reliableChannel;
    private int unreliableChannel;
    private bool isStarted = false;
    private byte error;

    private float lastMovementUpdate;
    private float movementUpdateRate = 0.016f;

    private List<GameServerClient> clients = new List<GameServerClient>();
    
	private void Start () {
        NetworkTransport.Init();
        ConnectionConfig cc = new ConnectionConfig();

        reliableChannel = cc.AddChannel(QosType.ReliableSequenced);
        unreliableChannel = cc.AddChannel(QosType.Unreliable);

        HostTopology topology = new HostTopology(cc, MAX_CONNECTION);
        hostID = NetworkTransport.AddHost(topology, port, null);
        // Both hosts share one topology and port; each event's recHostID tells which one it came
        // from.
        webHostID = NetworkTransport.AddWebsocketHost(topology, port, null);
        isStarted = true;
	}

    private void Update() {
        if (!isStarted)
            return;

        int recHostID;
        int recConnectionID;
        int recChannelID;
        byte[] recBuffer = new byte[1024];
        int bufferSize = 1024;
        int dataSize;
        byte recError;
        NetworkEventType types;
        while ((types = NetworkTransport.Receive(out recHostID, out recConnectionID, out recChannelID, recBuffer, bufferSize, out dataSize, out recError)) != NetworkEventType.Nothing) {
            switch (types) {
                case NetworkEventType.ConnectEvent:
                    OnConnection(recHostID, recConnectionID);
                    break;
                case NetworkEventType.DataEvent:
                    // The stream spans the whole 1024-byte buffer; Deserialize reads one object
                    // from its start, and message types other than the two below are ignored.
                    Stream stream = new MemoryStream(recBuffer);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new MessageBinder();
                    object message = formatter.Deserialize(stream);
                    if (message.GetType() == typeof(TransformInfo)) {
                        TransformInfo mess = (TransformInfo)message;
                        OnMyPosition(recConnectionID, mess.xPos, mess.yPos, mess.zPos, mess.xRot, mess.yRot, mess.zRot, mess.score);
                    }
                    else if (message.GetType() == typeof(Name)) {
                        Name mess = (Name)message;
                        OnNameIs(recConnectionID, mess.playerName);
                    }
                    break;
                case NetworkEventType.DisconnectEvent:
                    OnDisconnection(recConnectionID);
                    break;
            }
        }

        // At 60 frames per second a frame lasts about 0.0167 s, just over the 0.016 s rate, so
        // every frame sends; at 120 frames per second roughly every other frame does.
        if (Time.time - lastMovementUpdate > movementUpdateRate) {
            lastMovementUpdate = Time.time;
            AskPosition ap = new AskPosition();
            Send(ap, unreliableChannel, clients);
        }
    }

    private void OnMyPosition(int cnnId, float x, float y, float z, float rx, float ry, float rz, float score) {

        clients.Find(a => a.connectionID == cnnId).position = new Vector3(x, y, z);
        clients.Find(a => a.connectionID == cnnId).rotation = new Vector3(rx, ry, rz);
        clients.Find(a => a.connectionID == cnnId).score = score;

        // The snapshot covers every client, the sender included, and clients skip their own entry;
        // only zRot of the rotation is filled, so xRot and yRot arrive as 0.
        List<TransformInfo> packetsToForward = new List<TransformInfo>();
        foreach (GameServerClient c in clients) {
            TransformInfo p = new TransformInfo();
            p.connectionID = c.connectionID;
            p.xPos = c.position.x;
            p.yPos = c.position.y;
            p.zPos = c.position.z;
            p.zRot = c.rotation.z;
            p.score = c.score;
            packetsToForward.Add(p);
        }

        UpdateEveryoneElse uee = new UpdateEveryoneElse();
        uee.playerTransforms = packetsToForward;
        // Each reply triggers its own broadcast, so with 3 clients one AskPosition round sends 3
        // broadcasts of 3 entries each.
        Send(uee, unreliableChannel, clients);
    }

    private void OnNameIs(int cnnID, string playerName) {
        //Link the name to connection id
        clients.Find(x => x.connectionID == cnnID).playerName = playerName;

        //Tell everyone a new player has connected

        CNN cnn = new CNN();
        cnn.connectionID = cnnID;
        cnn.playerName = playerName;

        // The new player also receives this CNN, which is how its own avatar gets spawned.
        Send(cnn, reliableChannel, clients);
    }

    private void OnConnection(int hostId, int cnnId) {
        GameServerClient c = new GameServerClient();
        c.hostID = hostId;
        c.connectionID = cnnId;
        c.playerName = "TEMP";
        // The client is added before the list below is built, so AskName includes the new
        // connection itself; the client filters itself out by ID.
        clients.Add(c);

        //Ask their name
        AskName an = new AskName();
        an.cnnId = cnnId;

        List<NameAndID> otherPlayers = new List<NameAndID>();
        foreach (GameServerClient c2 in clients) {
            NameAndID otherPlayer = new NameAndID();
            otherPlayer.connectionID = c2.connectionID;
            otherPlayer.playerName = c2.playerName;
            otherPlayers.Add(otherPlayer);
        }
        an.otherPlayers = otherPlayers;

        Send(an, reliableChannel, cnnId);
    }

    private void OnDisconnection(int cnnId) {
        //Remove from list
        clients.Remove(clients.Find(x => x.connectionID == cnnId));

        //Tell everyone
        Disconnect d = new Disconnect();
        d.connectionID = cnnId;
        // Sent to the remaining clients only, since the record was already removed.
        Send(d, reliableChannel, clients);
    }

    private void Send(object message, int channelID, int cnnID) {
        List<GameServerClient> c = new List<GameServerClient>();
        c.Add(clients.Find(x => x.connectionID == cnnID));
        Send(message, channelID, c);
    }

    private void Send(object message, int channelID, List<GameServerClient> c) {
        MemoryStream stream = new MemoryStream();
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(stream, message);
        // ToArray copies only the written bytes, so msg.Length is the exact message size, and the
        // same bytes go to every recipient.
        byte[] msg = stream.ToArray();

        foreach (GameServerClient sc in c) {
            NetworkTransport.Send(sc.hostID, sc.connectionID, channelID, msg, msg.Length, out error);
        }
    }

}
