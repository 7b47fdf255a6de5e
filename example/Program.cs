// The start: does the engine's part. It joins the relay server (running one when none answers),
// shows the loading ring until two players are in, then builds the battle scene and runs its frames
// at real time, printing the board when it changes and taking typed commands for the mouse.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

var settings = PhotonNetwork.PhotonServerSettings.AppSettings;
if (!PhotonNetwork.ConnectUsingSettings())
{
    new RelayServer(settings.Server, settings.Port).Start();
    PhotonNetwork.ConnectUsingSettings();
}
Console.WriteLine($"Player {PhotonNetwork.LocalPlayer.ActorNumber}, at {settings.Server}:{settings.Port}. Waiting for the other player");

var clock = Stopwatch.StartNew();
float Elapsed()
{
    float seconds = (float)clock.Elapsed.TotalSeconds;
    clock.Restart();
    return seconds;
}

var ring = BattleScene.LoadingRing();
while (PhotonNetwork.CurrentRoom.PlayerCount < 2)
{
    PlayerLoop.Frame(Elapsed());
    Console.Write("\r" + string.Concat(ring.GetComponentsInChildren<Image>().Select(i => " .oO@"[(int)Math.Round(i.color.a * 4)])));
    Thread.Sleep(50);
}
UnityEngine.Object.Destroy(ring);
Console.WriteLine("\rBattle! Type: play H | attack F E | leader F | end   (cards are numbered as shown)");

var scene = new BattleScene();
var commands = new ConcurrentQueue<string>();
new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) commands.Enqueue(line); }) { IsBackground = true }.Start();
string shown = null;
while (true)
{
    while (commands.TryDequeue(out string command))
    {
        try
        {
            if (!scene.Command(command)) Console.WriteLine("Nothing happens.");
        }
        catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("Type: play H | attack F E | leader F | end");
        }
    }
    PlayerLoop.Frame(Elapsed());
    string board = scene.Board();
    if (board != shown) Console.WriteLine($"\n{shown = board}");
    Thread.Sleep(20);
}
