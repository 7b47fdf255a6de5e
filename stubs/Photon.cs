// Stand-in for Photon PUN and the Photon Realtime and Chat client types the game uses. It connects to
// the relay server stand-in (PhotonServer.cs) over TCP, one JSON line per message: RPCs go to the
// other players and received ones run in a frame on the PhotonView with the same ViewID.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }

    public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }

    public enum ConnectionProtocol { Udp, Tcp, WebSocket, WebSocketSecure }
}

namespace Photon.Realtime
{
    public class AppSettings
    {
        public string AppIdChat = "";
        public string AppVersion;
        public string FixedRegion;
        public string Server = "localhost";
        public int Port = 5055;
        public string ProxyServer;
        public ConnectionProtocol Protocol;
        public bool EnableProtocolFallback = true;
        public DebugLevel NetworkLogging = DebugLevel.ERROR;

        public bool IsBestRegion => string.IsNullOrEmpty(FixedRegion);
        public bool IsDefaultNameServer => string.IsNullOrEmpty(Server);
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
    }

    public class Room
    {
        public int PlayerCount { get; internal set; }
    }
}

namespace Photon.Chat
{
    public class ChatAppSettings
    {
        public string AppIdChat;
        public string AppVersion;
        public string FixedRegion;
        public DebugLevel NetworkLogging;
        public ConnectionProtocol Protocol;
        public bool EnableProtocolFallback;
        public string Server;
        public ushort Port;
        public string ProxyServer;
    }
}

namespace Photon.Chat.Demo
{
    /// <summary>Stand-in for Photon's chat demo window: it shows one channel at a time.</summary>
    public class ChatGui : MonoBehaviour
    {
        public string shownChannel;

        public void ShowChannel(string channelName) => shownChannel = channelName;
    }
}

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;

        /// <summary>All runs the method here at once and sends it; Others only sends it.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.All) Run(methodName, parameters);
            PhotonNetwork.Send(JsonSerializer.Serialize(new { view = ViewID, rpc = methodName, args = parameters }));
        }

        /// <summary>The [PunRPC] method of that name on this object whose parameters fit the arguments.</summary>
        internal void Run(string methodName, object[] parameters)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m =>
                    m.Name == methodName && m.IsDefined(typeof(PunRPC)) && m.GetParameters().Length == parameters.Length
                    && m.GetParameters().Zip(parameters, (p, a) => p.ParameterType.IsInstanceOfType(a)).All(fits => fits));
                if (method != null)
                {
                    method.Invoke(behaviour, parameters);
                    return;
                }
            }
        }
    }

    public static class PhotonNetwork
    {
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static Player LocalPlayer { get; } = new Player();
        public static Room CurrentRoom { get; } = new Room();
        static TcpClient client;
        static StreamWriter writer;
        static ConcurrentQueue<JsonElement> received;

        /// <summary>
        /// Joins the relay server at AppSettings.Server and Port and takes the actor number it gives;
        /// false when no server answers there.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            client?.Close();
            try
            {
                client = new TcpClient(PhotonServerSettings.AppSettings.Server, PhotonServerSettings.AppSettings.Port);
            }
            catch (SocketException)
            {
                return false;
            }
            var reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            LocalPlayer.ActorNumber = JsonDocument.Parse(reader.ReadLine()).RootElement.GetProperty("actor").GetInt32();
            var queue = received = new ConcurrentQueue<JsonElement>();
            new Thread(() => Receive(reader, queue)) { IsBackground = true }.Start();
            new GameObject("PhotonMono").AddComponent<PhotonHandler>();
            return true;
        }

        internal static void Send(string message) => writer?.WriteLine(message);

        static void Receive(StreamReader reader, ConcurrentQueue<JsonElement> queue)
        {
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    JsonElement message = JsonDocument.Parse(line).RootElement;
                    if (message.TryGetProperty("count", out JsonElement count)) CurrentRoom.PlayerCount = count.GetInt32();
                    else queue.Enqueue(message);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        /// <summary>Runs the received RPCs in order; one for a view not built yet waits, and those behind it.</summary>
        class PhotonHandler : MonoBehaviour
        {
            void Update()
            {
                while (received.TryPeek(out JsonElement message))
                {
                    PhotonView view = FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == message.GetProperty("view").GetInt32());
                    if (view == null) return;
                    received.TryDequeue(out _);
                    view.Run(message.GetProperty("rpc").GetString(), message.GetProperty("args").EnumerateArray()
                        .Select(a => a.ValueKind == JsonValueKind.Number ? a.GetInt32() : (object)a.GetString()).ToArray());
                }
            }
        }
    }
}
