// Stand-in for Photon's game server: a relay on this machine that numbers players 1, 2, … in the
// order they join, tells every player how many are in, and passes each RPC line on to the others.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Photon.Pun
{
    public class RelayServer
    {
        readonly TcpListener listener;
        readonly List<StreamWriter> players = new List<StreamWriter>();
        int joined;

        public RelayServer(string host, int port) => listener = new TcpListener(Dns.GetHostAddresses(host)[0], port);

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Every client joins one shared group; there are no rooms here, unlike Photon, where
        /// players join a named room.
        /// </summary>
        void Serve(TcpClient client)
        {
            var player = new StreamWriter(client.GetStream()) { AutoFlush = true };
            lock (players)
            {
                Tell(player, $"{{\"actor\":{++joined}}}");
                players.Add(player);
                TellCount();
            }
            new Thread(() =>
            {
                var reader = new StreamReader(client.GetStream());
                try
                {
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        lock (players) players.FindAll(p => p != player).ForEach(p => Tell(p, line));
                    }
                }
                catch (IOException)
                {
                }
                lock (players)
                {
                    players.Remove(player);
                    TellCount();
                }
            }) { IsBackground = true }.Start();
        }

        void TellCount() => players.ForEach(p => Tell(p, $"{{\"count\":{players.Count}}}"));

        static void Tell(StreamWriter player, string line)
        {
            try
            {
                player.WriteLine(line);
            }
            catch (IOException)
            {
            }
        }
    }
}
