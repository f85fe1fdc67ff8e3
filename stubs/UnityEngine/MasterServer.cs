// Stand-in for Unity's legacy MasterServer and HostData: it lists the room this process registers and
// the rooms the start program's `room` command adds (hosted elsewhere); requests are printed as `net> ...`.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's MasterServerEvent also has RegistrationFailedGameType, with value 1; this stub
    /// leaves it out, so that value and name are never raised here.
    /// </summary>
    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0, RegistrationFailedNoServer = 2,
        RegistrationSucceeded = 3, HostListReceived = 4
    }

    public sealed class HostData
    {
        public string gameType = "";
        public string gameName = "";
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip = new string[0];
        public int port;
        public bool passwordProtected;
        public string comment = "";
        public string guid = "";
        internal string password = "";
        internal bool own;

        // The room this process hosts shows its current players and password.
        internal void Refresh()
        {
            if (!own) return;
            connectedPlayers = 1 + (Network.isServer ? Network.connections.Length : 0);
            playerLimit = Network.maxConnections + 1;
            password = Network.incomingPassword ?? "";
            passwordProtected = password != "";
        }
    }

    public static class MasterServer
    {
        static readonly List<HostData> rooms = new List<HostData>();
        static HostData ownRoom;
        static int remoteCount;

        internal static void Reset()
        {
            rooms.Clear();
            ownRoom = null;
            remoteCount = 0;
        }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            Runtime.Print("net> MasterServer.RegisterHost " + gameTypeName + " " + Network.Format(gameName) + " " + Network.Format(comment));
            if (!Network.isServer)
            {
                Network.Raise("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer);
                return;
            }
            UnregisterOwn();
            ownRoom = new HostData
            {
                own = true, gameType = gameTypeName, gameName = gameName, comment = comment ?? "",
                ip = new[] { "127.0.0.1" }, port = Network.ServerPort, guid = "local"
            };
            ownRoom.Refresh();
            rooms.Add(ownRoom);
            Network.Raise("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
        }

        public static void UnregisterHost()
        {
            Runtime.Print("net> MasterServer.UnregisterHost");
            UnregisterOwn();
        }

        internal static void UnregisterOwn()
        {
            if (ownRoom != null) rooms.Remove(ownRoom);
            ownRoom = null;
        }

        /// <summary>
        /// gameTypeName is ignored in this stub, unlike Unity, where the list holds only hosts of
        /// the requested game type. PollHostList then returns every room in the list whatever its
        /// type, including the one this process registered.
        /// </summary>
        public static void RequestHostList(string gameTypeName)
        {
            Runtime.Print("net> MasterServer.RequestHostList " + gameTypeName);
            Network.Raise("OnMasterServerEvent", MasterServerEvent.HostListReceived);
        }

        public static HostData[] PollHostList()
        {
            foreach (HostData h in rooms) h.Refresh();
            return rooms.ToArray();
        }

        internal static void AddRemote(string name, int players, int limit, string comment, string password)
        {
            remoteCount++;
            rooms.Add(new HostData
            {
                gameName = name, connectedPlayers = players, playerLimit = limit, comment = comment ?? "",
                password = password ?? "", passwordProtected = !string.IsNullOrEmpty(password),
                ip = new[] { "10.0.0." + remoteCount }, port = 4242, guid = "remote" + remoteCount
            });
        }

        internal static HostData Find(HostData host)
        {
            return rooms.FirstOrDefault(r => ReferenceEquals(r, host)) ?? rooms.FirstOrDefault(r => r.guid == host.guid);
        }
    }
}
