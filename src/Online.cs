using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Online : MonoBehaviour
{

    // Defines the delay for ping requests
    public const float PING_TIME = 3;

    // Server IP
    public static string ServerIP = string.Empty;


    public const string NO_MANS_LAND_ID = "nomansland";
    public const string LOBBY_ID = "lobby";
    public const string AUTOMATCH_QUEUE_ID = "automatchQueue";

    // Actual user ID and alias
    public static string userId;
    public static string alias;

    /// <summary>
    /// The websocket.
    /// </summary>
    public BestHTTP.WebSocket.WebSocket websocket;

    public static Online online;

    // list that holds all messages sent from the server
    public static List<string> buffer;


    // Check if we can reconnect
    public static bool permitReconnect = true;
    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        if (online == null)
        {
            online = this;

            buffer = new List<string>();
            // The first instance survives scene loads and owns the shared buffer; later copies
            // destroy themselves.
            DontDestroyOnLoad(gameObject);
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Get the URL of the game server.
    /// </summary>
    public static string GetURL(string relativePath)
    {
        // ServerIP starts empty, so it must be assigned before any URL is built.
        return "http://" + ServerIP + "/" + relativePath;
    }

    /// <summary>
    /// Get the WS URL of the game server.
    /// </summary>
    public static string GetWSURL(string relativePath)
    {
        return "ws://" + ServerIP + "/" + relativePath;
    }

    /// <summary>
    /// Connect to Websocket.
    /// </summary>
    public static void Connect()
    {
        // Avoid multiple connections
        Disconnect();

        // The device identifier, type and model are sent as query parameters; userId should be set
        // before connecting.
        online.websocket = new BestHTTP.WebSocket.WebSocket(new Uri(GetWSURL("realtime/connectWS?userId=" + userId+"&macAddress="+SystemInfo.deviceUniqueIdentifier) + "&deviceId=" + SystemInfo.deviceType + "&device=" + SystemInfo.deviceModel), "null", "chat, superchat");
        online.websocket.OnMessage += HandleWebsocketOnTextMessageRecv;
        online.websocket.OnOpen += HandleWebsocketOnOpen;

        // Connect
        if (permitReconnect)
            online.websocket.Open();
    }



    /// <summary>
    /// Disconnect from Websocket.
    /// </summary>
    public static void Disconnect()
    {
        if (online.websocket != null)
        {
            Debug.Log("websocket closed");
            online.websocket.Close();
            // Handlers are detached so a closed socket can no longer queue messages.
            online.websocket.OnMessage -= HandleWebsocketOnTextMessageRecv;
            online.websocket.OnOpen -= HandleWebsocketOnOpen;
            online.websocket = null;
        }
    }

    /// <summary>
    /// Handles the websocket on open.
    /// </summary>
    /// <param name="webSocket">Web socket.</param>
    private static void HandleWebsocketOnOpen(BestHTTP.WebSocket.WebSocket webSocket)
    {
        Debug.Log("WEBSOCKET OPEN");
    }

    /// <summary>
    /// Handles text message received from the Websocket.
    /// </summary>
    /// <param name="webSocket">Web socket.</param>
    /// <param name="message">Message.</param>
    private static void HandleWebsocketOnTextMessageRecv(BestHTTP.WebSocket.WebSocket webSocket, string message)
    {
        // Messages are appended in arrival order, and GetMessage removes them from the front as a
        // FIFO queue.
        buffer.Add(message);
    }

    /// <summary>
    /// Extract the first message from message queue.
    /// </summary>
    /// <returns>The message.</returns>
    public static string GetMessage()
    {
        // Returns null both before Awake creates the buffer and when the queue is empty.
        if (buffer == null || buffer.Count == 0)
        {
            return null;
        }

        string message = buffer[0];
        // RemoveAt(0) shifts the remaining entries, so each read costs time in proportion to the
        // queue length.
        buffer.RemoveAt(0);
        return message;
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static Online Instance
    {
        get
        {
            return online;
        }
    }

    /// <summary>
    /// Sends a request to the server.
    /// </summary>
    /// <param name="data">Data.</param>
    public static void Send(Hashtable data)
    {
        // Sends made while disconnected are dropped silently.
        if (online.websocket != null)
        {
            string msg = data.toJson();
            // Ping and pong traffic is left out of the log to avoid flooding it.
            if (!msg.Contains("Pong") && !msg.Contains("Ping"))
            {
                Debug.Log(msg);
            }

            online.websocket.Send(msg);
        }
    }
}
