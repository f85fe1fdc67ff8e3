// Stand-in for Unity's legacy Network class: one peer per process; the remote peers are played by the
// start program's commands (the Remote... methods), and what goes out to them is printed as `net> ...`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's NetworkPeerType also has Connecting. Here Connect goes straight from Disconnected to
    /// Client within the one call, so a connecting state is never seen.
    /// </summary>
    public enum NetworkPeerType { Disconnected, Server, Client }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum NetworkConnectionError
    {
        NoError = 0, ConnectionFailed = 15, AlreadyConnectedToAnotherServer = 16, TooManyConnectedPlayers = 18,
        InvalidPassword = 23
    }

    [Serializable]
    public struct NetworkPlayer
    {
        internal int index;
        public NetworkPlayer(int index) { this.index = index; }
        /// <summary>
        /// This is a fixed loopback address built from the index, whereas Unity reports the address
        /// the player actually connected from.
        /// </summary>
        public string ipAddress { get { return "127.0.0." + (index + 1); } }
        public override string ToString() { return index.ToString(); }
        public override bool Equals(object o) { return o is NetworkPlayer p && p.index == index; }
        public override int GetHashCode() { return index; }
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
    }

    public struct NetworkMessageInfo
    {
        public NetworkPlayer sender;
        public double timestamp;
        public NetworkView networkView;
    }

    public static class Network
    {
        static NetworkPlayer _player;
        static readonly List<NetworkPlayer> peers = new List<NetworkPlayer>();
        static readonly List<KeyValuePair<string, object[]>> events = new List<KeyValuePair<string, object[]>>();
        static readonly List<string[]> buffered = new List<string[]>();
        static int nextPlayer = 1, serverPort;
        static HostData joined;

        public static NetworkPeerType peerType { get; private set; }
        public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
        public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
        public static NetworkPlayer player { get { return _player; } }
        public static NetworkPlayer[] connections { get { return peers.ToArray(); } }
        public static string incomingPassword = "";
        public static int maxConnections { get; private set; }
        internal static int levelPrefix;

        internal static bool HasPeers { get { return isClient || (isServer && peers.Count > 0); } }
        internal static int ServerPort { get { return serverPort; } }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // Incoming events are handled at the end of the frame they arrive in: a menu they open starts in
            // the next frame, after the commands typed in between (the remote side's first replies).
            Runtime.EndOfFrame += Deliver;
            Runtime.OnReset += Reset;
        }

        static void Reset()
        {
            ClearSession();
            events.Clear();
            incomingPassword = "";
            nextPlayer = 1;
            NetworkView.ResetIds();
            MasterServer.Reset();
        }

        static void ClearSession()
        {
            if (joined != null) joined.connectedPlayers = Math.Max(1, joined.connectedPlayers - 1);
            joined = null;
            peerType = NetworkPeerType.Disconnected;
            _player = new NetworkPlayer(0);
            peers.Clear();
            buffered.Clear();
            maxConnections = 0;
            levelPrefix = 0;
            NetworkView.lastState.Clear();
            MasterServer.UnregisterOwn();
        }

        internal static void Raise(string message, params object[] args) { events.Add(new KeyValuePair<string, object[]>(message, args)); }

        static void Deliver()
        {
            var now = events.ToList();
            events.Clear();
            foreach (var e in now) Runtime.SendAll(e.Key, e.Value);
        }

        // ---- this peer ----
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            // No port is bound and useNat is ignored. listenPort is only stored, unlike Unity,
            // where this call starts listening for connections.
            if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            peerType = NetworkPeerType.Server;
            _player = new NetworkPlayer(0);
            maxConnections = connections;
            serverPort = listenPort;
            Raise("OnServerInitialized");
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(HostData host) { return Connect(host, ""); }
        public static NetworkConnectionError Connect(HostData host, string password)
        {
            if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            HostData room = host == null ? null : MasterServer.Find(host);
            if (room != null) room.Refresh();
            Runtime.Print("net> Connect " + Format(host == null ? null : host.gameName));
            NetworkConnectionError refused = room == null ? NetworkConnectionError.ConnectionFailed
                : (room.password ?? "") != "" && room.password != (password ?? "") ? NetworkConnectionError.InvalidPassword
                : room.connectedPlayers >= room.playerLimit ? NetworkConnectionError.TooManyConnectedPlayers
                : NetworkConnectionError.NoError;
            if (refused != NetworkConnectionError.NoError)
            {
                Runtime.Print("net: connection refused, " + refused);
                Raise("OnFailedToConnect", refused);
            }
            else
            {
                peerType = NetworkPeerType.Client;
                _player = new NetworkPlayer(Math.Max(1, room.connectedPlayers));
                peers.Add(new NetworkPlayer(0));
                if (!room.own)
                {
                    joined = room;
                    room.connectedPlayers++;
                }
                Raise("OnConnectedToServer");
            }
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            // Unity also has Disconnect(int timeout), which waits for the last messages. This stub
            // has only the parameterless form, and it takes effect at once.
            if (peerType == NetworkPeerType.Disconnected) return;
            if (HasPeers) Runtime.Print("net> Disconnect");
            ClearSession();
            Raise("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        /// <summary>
        /// This always returns true, whereas Unity checks whether this machine has a public IP
        /// address.
        /// </summary>
        public static bool HavePublicAddress() { return true; }
        public static void SetLevelPrefix(int prefix) { levelPrefix = prefix; }
        /// <summary>
        /// Both bodies are empty, so message groups are never switched off in this stub. In Unity
        /// these calls stop sending to, or receiving from, that group.
        /// </summary>
        public static void SetSendingEnabled(int group, bool enabled) { }
        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled) { }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
            foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>(true))
            {
                view.SetId(NetworkView.NextInstantiatedId(), _player);
                view.group = group;
            }
            NetworkView first = go.GetComponentInChildren<NetworkView>();
            Send("Instantiate " + prefab.name + (first != null ? " view " + first.viewID : ""), null, "", true);
            return clone;
        }

        // Prints a message that goes to the remote peers, and keeps the buffered ones for later joiners.
        internal static void Send(string head, string to, string tail, bool buffer)
        {
            if (buffer && isServer) buffered.Add(new[] { head, tail });
            if (HasPeers) Runtime.Print("net> " + head + (to != null ? " to " + to : "") + tail);
        }

        // ---- the remote side, played by the start program's commands ----
        /// <summary>`room`: the master server lists a room hosted elsewhere.</summary>
        public static void AddRemoteRoom(string name, int players, int limit, string comment, string password)
        {
            MasterServer.AddRemote(name, players, limit, comment, password);
        }

        /// <summary>`peer join`: a remote player connects to this server; returns its number (-1 if not a server).</summary>
        public static int RemotePlayerJoin()
        {
            if (!isServer) { Runtime.Print("net: not a server"); return -1; }
            var p = new NetworkPlayer(nextPlayer++);
            peers.Add(p);
            foreach (string[] b in buffered) Runtime.Print("net> " + b[0] + " to player " + p + b[1]);
            Raise("OnPlayerConnected", p);
            return p.index;
        }

        /// <summary>`peer leave N`: remote player N leaves this server.</summary>
        public static void RemotePlayerLeave(int n)
        {
            var p = new NetworkPlayer(n);
            if (!isServer || !peers.Remove(p)) { Runtime.Print("net: no player " + n); return; }
            Raise("OnPlayerDisconnected", p);
        }

        /// <summary>`peer drop`: the server this client is connected to goes away.</summary>
        public static void RemoteServerDrop()
        {
            if (!isClient) { Runtime.Print("net: not a client"); return; }
            ClearSession();
            Raise("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
        }

        // A remote message comes after the events that arrived before it.
        static bool Arrive()
        {
            if (peerType == NetworkPeerType.Disconnected) { Runtime.Print("net: not connected"); return false; }
            Deliver();
            return true;
        }

        /// <summary>`peer rpc VIEWID METHOD ARGS...`: a remote RPC reaches that view.</summary>
        public static void RemoteRPC(int viewId, string method, string[] args)
        {
            if (!Arrive()) return;
            NetworkView view = FindView(viewId);
            if (view != null) view.Receive(method, args ?? new string[0], true, RemoteSender(view));
        }

        /// <summary>`peer instantiate`: a remote Network.Instantiate; the views get ids viewId, viewId+1...</summary>
        public static GameObject RemoteInstantiate(GameObject prefab, int viewId, int owner, Vector3 position)
        {
            if (!Arrive()) return null;
            var go = (GameObject)Object.Instantiate(prefab, position, prefab.transform.rotation);
            foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>(true))
                view.SetId(viewId++, new NetworkPlayer(owner));
            return go;
        }

        /// <summary>`peer state VIEWID V...`: a remote OnSerializeNetworkView stream for that view.</summary>
        public static void RemoteState(int viewId, string[] values)
        {
            if (!Arrive()) return;
            NetworkView view = FindView(viewId);
            if (view == null) return;
            if (!(view.observed is MonoBehaviour)) { Runtime.Print("net: view " + viewId + " observes no script"); return; }
            var stream = new BitStream(values ?? new string[0]);
            var info = new NetworkMessageInfo { sender = RemoteSender(view), timestamp = Time.time, networkView = view };
            Runtime.Invoke(view.observed, "OnSerializeNetworkView", new object[] { stream, info });
        }

        static NetworkView FindView(int viewId)
        {
            NetworkView view = NetworkView.Find(new NetworkViewID { id = viewId });
            if (view == null) Runtime.Print("net: view " + viewId + " not found");
            return view;
        }

        static NetworkPlayer RemoteSender(NetworkView view)
        {
            if (view.owner != _player) return view.owner;
            return isServer && peers.Count > 0 ? peers[0] : new NetworkPlayer(isServer ? 1 : 0);
        }

        // ---- values as typed by the commands and printed in `net>` lines ----
        internal static object Parse(string s, Type t)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            float[] f = t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Quaternion)
                ? s.Trim('(', ')').Split(',').Select(x => float.Parse(x.Trim(), inv)).ToArray() : null;
            if (t == typeof(string)) return s;
            if (t == typeof(bool)) return s == "1" || s.ToLowerInvariant() == "true";
            if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
            if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0f);
            if (t == typeof(Quaternion)) return new Quaternion(f[0], f[1], f[2], f[3]);
            if (t == typeof(NetworkPlayer)) return new NetworkPlayer(int.Parse(s, inv));
            if (t == typeof(NetworkViewID)) return NetworkView.IdOf(int.Parse(s, inv));
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, inv);
        }

        internal static string Format(object v)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case float x: return x.ToString(inv);
                case Vector2 a: return Format(a.x) + "," + Format(a.y);
                case Vector3 a: return Format(a.x) + "," + Format(a.y) + "," + Format(a.z);
                case Quaternion q: return Format(q.x) + "," + Format(q.y) + "," + Format(q.z) + "," + Format(q.w);
                case IFormattable i: return i.ToString(null, inv);
                default: return v.ToString();
            }
        }
    }
}
