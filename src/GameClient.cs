/*
 * Client side of a small UDP game session: Connect opens a transport host and connects to a server
 * on the local machine, then Update drains incoming events each frame and routes deserialized
 * messages to handlers. The handshake is AskName (the server gives our connection ID and lists
 * players), then our Name reply, then a CNN broadcast that spawns our own avatar and sets
 * isStarted. After that, each AskPosition is answered with our transform and score, and
 * UpdateEveryoneElse moves the other players' avatars. The players dictionary, keyed by connection
 * ID, is shared by the handlers.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

class Player {
    public string playerName;
    public GameObject avatar;
    public int connectionID;
}

class GamePlayer {
    public string playerName;
    public GameObject avatar;
    public int connectionID;
}

public class GameClient : MonoBehaviour {
    private const int MAX_CONNECTION = 20;

    private int port = 6789;

    private int hostID;
    private int webHostID;
    private int reliableChannel;
    private int unreliableChannel;


    /// <summary>
    /// Server-side connection ID for this client, set from AskName and used to tell our avatar
    /// apart from the others.
    /// </summary>
    private int ourClientId;
    /// <summary>
    /// Local ID of the connection to the server, which Send needs; it need not equal ourClientId.
    /// </summary>
    private int connectionID;

    private float connectionTime;
    private bool isConnected = false;
    private bool isStarted = false;
    private byte error;
    private string playerName;

    private Dictionary<int, GamePlayer> players = new Dictionary<int, GamePlayer>();
    public GameObject playerPrefab;
    public GameObject genericPlayerPrefab;

    public void Connect() {
        string pName = GameObject.Find("NameInput").GetComponent<InputField>().text;
        // An empty name returns before any transport setup, so Connect can be called again.
        if (pName == string.Empty) {
            Debug.Log("You must enter a name");
            return;
        }

        playerName = pName;

        NetworkTransport.Init();
        ConnectionConfig cc = new ConnectionConfig();

        reliableChannel = cc.AddChannel(QosType.ReliableSequenced);
        unreliableChannel = cc.AddChannel(QosType.Unreliable);
        HostTopology topology = new HostTopology(cc, MAX_CONNECTION);
        // Port 0 lets the transport pick any free local port; the server's port is the fixed 6789.
        hostID = NetworkTransport.AddHost(topology, 0);
        // Connect only starts the handshake; isConnected is set at once, and the server's answer
        // arrives later as an AskName message.
        connectionID = NetworkTransport.Connect(hostID, "127.0.0.1", port, 0, out error);
        Debug.Log("connected");
        connectionTime = Time.time;
        isConnected = true;
    }

    private void Update() {
        if (!isConnected) {
            return;
        }

        int recHostID;
        int recConnectionID;
        int recChannelID;
        byte[] recBuffer = new byte[4096];
        int bufferSize = 4096;
        int dataSize;
        byte recError;
        NetworkEventType types;
        // Receive is called until it reports Nothing, so every event queued since the last frame
        // is handled in one Update.
        while ((types = NetworkTransport.Receive(out recHostID, out recConnectionID, out recChannelID, recBuffer, bufferSize, out dataSize, out recError)) != NetworkEventType.Nothing) {
            switch (types) {
                case NetworkEventType.DataEvent:
                    // The stream spans the whole buffer rather than dataSize; Deserialize reads
                    // one object graph from its start.
                    Stream stream = new MemoryStream(recBuffer);
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder limits which types can be created; a type outside its set makes
                    // Deserialize throw.
                    formatter.Binder = new MessageBinder();
                    object message = formatter.Deserialize(stream);
                    if (message.GetType() == typeof(AskName)) {
                        AskName askName = (AskName)message;
                        OnAskName(askName);
                    }
                    else if (message.GetType() == typeof(CNN)) {
                        CNN cnn = (CNN)message;
                        SpawnPlayer(cnn.playerName, cnn.connectionID);
                    }
                    else if (message.GetType() == typeof(Disconnect)) {
                        Disconnect disconnect = (Disconnect)message;
                        PlayerDisconnected(disconnect.connectionID);
                    }
                    else if (message.GetType() == typeof(AskPosition)) {
                        AskPosition askPosition = (AskPosition)message;
                        OnAskPosition(askPosition);
                    }
                    else if (message.GetType() == typeof(UpdateEveryoneElse)) {
                        UpdateEveryoneElse updateEveryoneElse = (UpdateEveryoneElse)message;
                        OnUpdateEveryoneElse(updateEveryoneElse);
                    }
                    else {
                        Debug.Log("Unrecognizable message...");
                    }
                    break;
                case NetworkEventType.ConnectEvent:
                    break;
                case NetworkEventType.DisconnectEvent:
                    break;
            }
        }
    }

    private void OnUpdateEveryoneElse(UpdateEveryoneElse uee) {
        List<TransformInfo> positions = uee.playerTransforms;
        for (int i = 0; i < positions.Count; i++) {
            // Our own entry is skipped because our avatar is driven locally, and IDs not yet
            // spawned are skipped so the dictionary lookups below always find their key.
            if (ourClientId != positions[i].connectionID && players.ContainsKey(positions[i].connectionID)) {
                Vector3 newPos = Vector3.zero;
                newPos.x = positions[i].xPos;
                newPos.y = positions[i].yPos;
                newPos.z = positions[i].zPos;
                Debug.Log(positions[i].connectionID + " : " + newPos);

                Vector3 newRot = Vector3.zero;
                newRot.x = positions[i].xRot;
                newRot.y = positions[i].yRot;
                newRot.z = positions[i].zRot;

                // The transform is set directly, then ServerUpdate stores the same position so the
                // avatar's own Update keeps moving its rigidbody there.
                players[positions[i].connectionID].avatar.transform.position = newPos;
                players[positions[i].connectionID].avatar.transform.rotation = Quaternion.Euler(newRot.x, newRot.y, newRot.z);
                Debug.Log(players[positions[i].connectionID].avatar.name + "'s position is " + newPos);

                // Only the z rotation is passed on; the server fills only zRot.
                players[positions[i].connectionID].avatar.GetComponent<GenericPlayerInterface>().ServerUpdate(newPos, newRot.z, positions[i].score);
            }
        }

    }

    private void OnAskPosition(AskPosition askPosition) {
        // Before our avatar exists there is nothing to report, and players[ourClientId] would not
        // be found.
        if (!isStarted)
            return;

        TransformInfo pt = new TransformInfo();
        Vector3 p = players[ourClientId].avatar.transform.position;

        pt.connectionID = ourClientId;
        pt.xPos = p.x;
        pt.yPos = p.y;
        pt.zPos = p.z;

        pt.xRot = players[ourClientId].avatar.transform.rotation.eulerAngles.x;
        pt.yRot = players[ourClientId].avatar.transform.rotation.eulerAngles.y;
        pt.zRot = players[ourClientId].avatar.transform.rotation.eulerAngles.z;
        pt.score = ScoreManager.score;

        // Sent unreliably: the server asks again about every frame, so a lost report is replaced
        // by the next one.
        Send(pt, unreliableChannel);
    }

    private void OnAskName(AskName askName) {

        //Set our player id!
        ourClientId = askName.cnnId;

        //Send our name to server
        Name nameMessage = new Name();
        nameMessage.playerName = playerName;
        Send(nameMessage, reliableChannel);

        List<NameAndID> otherPlayers = askName.otherPlayers;
        for (int  i = 0; i < otherPlayers.Count; i++) {
            // The list includes our own connection under a placeholder name; we spawn ourselves
            // only on the CNN broadcast after the server has our name.
            if (ourClientId != otherPlayers[i].connectionID) {
                SpawnPlayer(otherPlayers[i].playerName, otherPlayers[i].connectionID);
            }
        }
    }

    private void SpawnPlayer(string playerName, int cnnID) {

        GamePlayer player = new GamePlayer();

        //Is this us?
        if (cnnID == ourClientId) {
            // yes, our player
            GameObject gameObject = Instantiate(playerPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            // Our avatar is the PlayerMatchScript child of the controllable prefab; hiding the
            // name prompt and setting isStarted lets OnAskPosition start replying.
            player.avatar = gameObject.GetComponentInChildren<PlayerMatchScript>().gameObject;
            GameObject.Find("NameAsker").SetActive(false);
            isStarted = true;

        } else {
            // no, other player
            GameObject gameObject = Instantiate(genericPlayerPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            player.avatar = gameObject.GetComponentInChildren<GenericPlayerInterface>().gameObject;
        }

        // The entry is added last; Dictionary.Add throws if this connection ID is already in
        // players.
        player.playerName = playerName;
        player.connectionID = cnnID;
        player.avatar.transform.parent.GetComponentInChildren<TextMesh>().text = playerName;

        //Add to list
        players.Add(cnnID, player);
    }

    private void PlayerDisconnected(int cnnId) {
        if (!players.ContainsKey(cnnId))
            return;

        // Destroying the avatar's parent removes the whole spawned prefab, name label included.
        Destroy(players[cnnId].avatar.transform.parent.gameObject);
        players.Remove(cnnId);
    }

    private void Send(object message, int channelID) {
        // The stream over this fixed 1024-byte array cannot grow, so a message must serialize
        // within 1024 bytes; all 1024 bytes are sent, trailing zeros included.
        byte[] msg = new byte[1024];

        Stream stream = new MemoryStream(msg);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(stream, message);

        NetworkTransport.Send(hostID, connectionID, channelID, msg, 1024, out error);
    }
}
