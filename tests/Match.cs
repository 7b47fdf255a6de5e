using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// The start's battle scene, joined to a relay server on a free loopback port, with a bare socket
/// connection standing in for the other player.
/// </summary>
sealed class Match
{
    public readonly BattleScene scene;
    readonly StreamWriter toGame;
    readonly ConcurrentQueue<string> fromGame = new ConcurrentQueue<string>();

    /// <summary>The game joins first or second; a deck given replaces the scene's.</summary>
    public Match(bool gameJoinsFirst, params int[] deck)
    {
        PlayerLoop.Clear();
        var server = new RelayServer("localhost", 0);
        server.Start();
        PhotonNetwork.PhotonServerSettings.AppSettings.Port = server.Port;
        if (gameJoinsFirst) PhotonNetwork.ConnectUsingSettings();
        var other = new TcpClient("localhost", server.Port);
        if (!gameJoinsFirst) PhotonNetwork.ConnectUsingSettings();
        toGame = new StreamWriter(other.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(other.GetStream());
        new Thread(() =>
        {
            for (string line; (line = reader.ReadLine()) != null;)
            {
                JsonElement message = JsonDocument.Parse(line).RootElement;
                if (message.TryGetProperty("rpc", out JsonElement rpc))
                {
                    fromGame.Enqueue($"{rpc.GetString()}({string.Join(",", message.GetProperty("args").EnumerateArray())})");
                }
            }
        }) { IsBackground = true }.Start();
        scene = new BattleScene();
        if (deck.Length > 0) scene.gameManager.playerDeckList = deck.ToList();
    }

    /// <summary>Runs frames of simulated time, giving the network a moment between them.</summary>
    public void Run(float seconds)
    {
        for (float passed = 0; passed < seconds; passed += 0.05f)
        {
            Thread.Sleep(2);
            PlayerLoop.Frame(0.05f);
        }
    }

    /// <summary>The RPCs the other player has been sent since the last call, as Name(arg,…).</summary>
    public List<string> Sent()
    {
        Thread.Sleep(200);
        var sent = new List<string>();
        while (fromGame.TryDequeue(out string rpc)) sent.Add(rpc);
        return sent;
    }

    /// <summary>Sends the game an RPC as the other player's game would.</summary>
    public void Receive(int viewId, string rpc, params object[] args)
    {
        toGame.WriteLine(JsonSerializer.Serialize(new { view = viewId, rpc, args }));
        Thread.Sleep(50);
    }

    public int Count(GameObject parent) => parent.transform.childCount;
}
