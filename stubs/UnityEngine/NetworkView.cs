// Stand-in for Unity's legacy NetworkView, NetworkViewID and BitStream: view ids, ownership, RPCs run
// locally where this peer is a target and printed where they go to remote peers, and state streams.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    /// <summary>
    /// Unity also has Unreliable, which this stub lacks.
    /// </summary>
    public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1 }

    [Serializable]
    public struct NetworkViewID
    {
        internal int id;
        internal NetworkPlayer _owner;
        public NetworkPlayer owner { get { return _owner; } }
        public bool isMine { get { return Network.peerType == NetworkPeerType.Disconnected || _owner == Network.player; } }
        public override string ToString() { return id.ToString(); }
        public override bool Equals(object o) { return o is NetworkViewID v && v.id == id; }
        public override int GetHashCode() { return id; }
    }

    public sealed class NetworkView : Behaviour
    {
        static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();
        internal static readonly Dictionary<int, string> lastState = new Dictionary<int, string>();
        static int nextSceneId = 1, nextInstantiatedId = 1000, sendFrame;

        internal NetworkViewID _viewID;
        public Component observed;
        public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        public int group;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.LevelLoaded += LevelIds;
            Runtime.BeforeFrame += AssignIds;
            Runtime.EndOfFrame += SendStates;
        }

        internal static void ResetIds()
        {
            views.Clear();
            lastState.Clear();
            nextSceneId = 1;
            nextInstantiatedId = 1000;
            sendFrame = 0;
        }

        /// <summary>
        /// There is no setter here and no Network.AllocateViewID, unlike Unity, where a script can
        /// assign an allocated id. Ids come only from the automatic numbering below or from
        /// Network.Instantiate.
        /// </summary>
        public NetworkViewID viewID
        {
            get
            {
                if (!Registered) AssignIds();
                return _viewID;
            }
        }
        public NetworkPlayer owner { get { return viewID.owner; } }
        public bool isMine { get { return viewID.isMine; } }

        // A clone carries its original's id until it gets its own.
        bool Registered { get { return _viewID.id != 0 && views.TryGetValue(_viewID.id, out NetworkView v) && ReferenceEquals(v, this); } }

        // Scene views get ids 1, 2, 3... in creation order, the first time any id is needed; each level
        // numbers its own from 1 on (skipping ids still held, e.g. by DontDestroyOnLoad objects), so every
        // peer that loads it gives its views the same ids.
        static void LevelIds()
        {
            nextSceneId = 1;
            AssignIds();
        }

        static void AssignIds()
        {
            foreach (GameObject go in Runtime.LiveObjects())
                foreach (Component c in go.components)
                    if (c is NetworkView v && !v.destroyed && !v.Registered)
                        v.SetId(Free(ref nextSceneId), new NetworkPlayer(0));
        }

        static int Free(ref int counter)
        {
            while (views.TryGetValue(counter, out NetworkView v) && v) counter++;
            return counter++;
        }

        // Each player allocates from its own range (the server from 1000, player N from 1000 * (N + 1)).
        internal static int NextInstantiatedId()
        {
            int first = 1000 * (Network.player.index + 1);
            if (nextInstantiatedId < first || nextInstantiatedId >= first + 1000) nextInstantiatedId = first;
            return Free(ref nextInstantiatedId);
        }

        internal void SetId(int id, NetworkPlayer owner)
        {
            if (Registered) views.Remove(_viewID.id);
            _viewID = new NetworkViewID { id = id, _owner = owner };
            views[id] = this;
        }

        internal static NetworkViewID IdOf(int id)
        {
            NetworkView v = Find(new NetworkViewID { id = id });
            return v != null ? v._viewID : new NetworkViewID { id = id };
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            if (!views.TryGetValue(viewID.id, out NetworkView v) || !v)
            {
                AssignIds();
                views.TryGetValue(viewID.id, out v);
            }
            return v ? v : null;
        }

        // ---- RPCs ----
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            args = args ?? new object[0];
            if (mode != RPCMode.Server || Network.isClient)
                Network.Send("RPC " + name + "(" + string.Join(", ", args.Select(Network.Format)) + ")", mode.ToString(),
                    " view " + viewID, mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered);
            // To Server from the server itself goes nowhere (the game calls the method itself there).
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered)
                Receive(name, args, false, Network.player);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            args = args ?? new object[0];
            if (target == Network.player) Receive(name, args, false, Network.player);
            else Network.Send("RPC " + name + "(" + string.Join(", ", args.Select(Network.Format)) + ")", "player " + target, " view " + viewID, false);
        }

        // Runs the [RPC] method of that name whose parameters fit, on every script of the object.
        // The arguments are values (a local call) or strings parsed by parameter type (a remote one).
        internal void Receive(string name, object[] args, bool parse, NetworkPlayer sender)
        {
            var info = new NetworkMessageInfo { sender = sender, timestamp = Time.time, networkView = this };
            bool found = false;
            foreach (Component c in gameObject.components.ToList())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                foreach (MethodInfo m in RpcMethods(c.GetType(), name))
                {
                    object[] call = Fit(m, args, parse, info);
                    if (call == null) continue;
                    found = true;
                    // An RPC that yields runs as a coroutine of its script, as in Unity.
                    try { if (m.Invoke(c, call) is System.Collections.IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine); }
                    catch (Exception e) { Runtime.PrintException(e); }
                    break;
                }
            }
            if (!found)
                Runtime.Print("RPC call failed because the function '" + name + "' with " + args.Length
                    + " fitting argument(s) does not exist in any script attached to '" + gameObject.name + "'");
        }

        static IEnumerable<MethodInfo> RpcMethods(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.IsDefined(typeof(RPC), false)) yield return m;
        }

        static object[] Fit(MethodInfo m, object[] args, bool parse, NetworkMessageInfo info)
        {
            ParameterInfo[] ps = m.GetParameters();
            bool withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
            int count = withInfo ? ps.Length - 1 : ps.Length;
            if (args.Length > count) return null;
            var call = new object[ps.Length];
            for (int i = 0; i < count; i++)
            {
                Type t = ps[i].ParameterType;
                if (i >= args.Length)
                {
                    if (!ps[i].IsOptional) return null;
                    call[i] = ps[i].DefaultValue;
                }
                else if (parse)
                {
                    try { call[i] = Network.Parse((string)args[i], t); }
                    catch (Exception) { return null; }
                }
                else if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return null;
                else call[i] = args[i];
            }
            if (withInfo) call[ps.Length - 1] = info;
            return call;
        }

        // ---- state ----
        // At Unity's default send rate, 15 a second: every 4th frame.
        static void SendStates()
        {
            // The rate is counted in frames, not seconds. There is no Network.sendRate to change
            // it, as there is in Unity.
            if (!Network.HasPeers || ++sendFrame % 4 != 0) return;
            foreach (GameObject go in Runtime.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                {
                    if (!(c is NetworkView v) || v.destroyed || !v.enabled || v.stateSynchronization == NetworkStateSynchronization.Off) continue;
                    if (!(v.observed is MonoBehaviour script) || !script || !v.isMine) continue;
                    var stream = new BitStream(null);
                    var info = new NetworkMessageInfo { sender = Network.player, timestamp = Time.time, networkView = v };
                    Runtime.Invoke(script, "OnSerializeNetworkView", new object[] { stream, info });
                    if (stream.written.Count == 0) continue;
                    string text = string.Join(" ", stream.written);
                    if (lastState.TryGetValue(v._viewID.id, out string last) && last == text) continue;
                    lastState[v._viewID.id] = text;
                    Runtime.Print("net> state view " + v._viewID + " " + text);
                }
            }
        }
    }

    /// <summary>Writing, it records the values in order; reading, it hands out the values of a `peer state` command.</summary>
    public sealed class BitStream
    {
        internal readonly List<string> written = new List<string>();
        readonly Queue<string> toRead;

        internal BitStream(string[] values) { if (values != null) toRead = new Queue<string>(values); }

        public bool isWriting { get { return toRead == null; } }

        /// <summary>
        /// Only int, float and Vector3 can be serialized here. Unity's BitStream also handles bool,
        /// char, short, Quaternion, NetworkPlayer and NetworkViewID, and it has isReading besides
        /// isWriting.
        /// </summary>
        public void Serialize(ref int value) { Value(ref value); }
        public void Serialize(ref float value) { Value(ref value); }
        public void Serialize(ref Vector3 value) { Value(ref value); }

        void Value<T>(ref T value)
        {
            if (isWriting) written.Add(Network.Format(value));
            else if (toRead.Count > 0) value = (T)Network.Parse(toRead.Dequeue(), typeof(T));
        }
    }
}
