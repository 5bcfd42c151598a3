/*
 * Opens a low-level transport host on socketPort with one reliable channel, then drains and logs
 * connect, data and disconnect events every frame. Connect needs socketID from Start and stores
 * connectionID, which SendSocketMessage then uses to send a length-prefixed string on the reliable
 * channel.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

class ServerClient
{
    public int connectionID;
    public string playerName;
}

public class Transport : MonoBehaviour {

    [SerializeField] int reliableChannelId;
    [SerializeField] int socketID;
    [SerializeField] int connectionID;

    [SerializeField] string serverAddress = "192.168.1.188";
    [SerializeField] int socketPort = 8888;
    [SerializeField] int maxConnections = 10;
    [SerializeField] int bufferSize = 1024;

    #region Monobehaviour

    // Use this for initialization
    void Start () {
        NetworkTransport.Init();

        ConnectionConfig conConfig = new ConnectionConfig();
        // AddChannel returns the channel's index, and Send needs that index to pick this reliable
        // channel.
        reliableChannelId = conConfig.AddChannel(QosType.Reliable);

        HostTopology hostTopology = new HostTopology(conConfig, maxConnections);

        // The returned host id names this socket in Connect and Send.
        socketID = NetworkTransport.AddHost(hostTopology, socketPort);

        Debug.Log("SocketId: " + socketID);
	}
	
	// Update is called once per frame
	void Update () {
        // Receive returns one queued event per call, so ReceiveMessages handles them all each frame.
        ReceiveMessages();
	}

    void ReceiveMessages()
    {
        int recieveSocketID;
        int recConnectionID;
        int channelID;
        byte[] receivedBuffer = new byte[1024];
        int dataSize;
        byte error;
        NetworkEventType recNetEvent;
        // Loops until Receive reports Nothing, so every queued event is handled this frame; for
        // that reason the Nothing case below is not reached inside the loop.
        while ((recNetEvent = NetworkTransport.Receive(out recieveSocketID, out recConnectionID, out channelID, receivedBuffer, bufferSize, out dataSize, out error)) != NetworkEventType.Nothing)
        {
            switch(recNetEvent)
            {
            
                case NetworkEventType.ConnectEvent:
                    Debug.Log("Connection Event Received");
                
                    break;
            
                case NetworkEventType.DataEvent:
                    Stream stream = new MemoryStream(receivedBuffer);
                    BinaryReader reader = new BinaryReader(stream);
                    // ReadString first reads the length prefix that BinaryWriter.Write(string)
                    // writes, then reads that many bytes of text.
                    string mssg = reader.ReadString();
                    Debug.Log("Message Received: " + mssg);
                    break;


                case NetworkEventType.DisconnectEvent:
                    Debug.Log("Client disconnected");
                    break;

                case NetworkEventType.Nothing:
                    break;
            }
        }
    }
#endregion

    public void Connect()
    {
        byte error;
        // The returned id names the connection at once, while a ConnectEvent reports when the
        // connection is made.
        connectionID = NetworkTransport.Connect(socketID, serverAddress, socketPort, 0, out error);
        Debug.Log("Connected to server. ConnectionID: " + connectionID);
    }

    public void SendSocketMessage()
    {
        byte error;
        byte[] buffer = new byte[1024];
        Stream stream = new MemoryStream(buffer);
        BinaryWriter writer = new BinaryWriter(stream);
        // Writes a length prefix and then the UTF-8 bytes: "HelloServer" has 11 characters, so one
        // length byte and 11 text bytes.
        writer.Write("HelloServer");
        writer.Flush();

        // Sends bufferSize bytes of the buffer; the receiver uses the length prefix to find where
        // the text ends.
        NetworkTransport.Send(socketID, connectionID, reliableChannelId, buffer, bufferSize, out error);
    }
}
