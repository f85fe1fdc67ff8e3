// The start program: registers the three levels, starts at level 0, reads typed commands and runs
// frames of the engine stand-in, as the Unity player would run the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using XInputDotNetPure;

public static class Program
{
    /// <summary>Registers the levels and the project's input axes, as the build settings and project settings do.</summary>
    public static void Setup()
    {
        Runtime.Reset();
        if (Runtime.levelCount == 0)
        {
            Runtime.RegisterLevel("splash", SplashScene.Build);
            Runtime.RegisterLevel("guiTemp", MenuScene.Build);
            Runtime.RegisterLevel("game2", GameScene.Build);
        }
        Input.DeclareAxis("VerticalGUI", KeyCode.DownArrow, KeyCode.UpArrow);
        Input.DeclareAxis("HorizontalGUI", KeyCode.LeftArrow, KeyCode.RightArrow);
        GamePad.Reset();
    }

    public static int Main(string[] args)
    {
        Setup();
        // Level 0 is loaded before the first command is read, so every command acts on a loaded
        // level.
        Runtime.LoadLevelNow(0);
        string line;
        // The loop ends in three ways: the game requests a quit, the input ends (ReadLine returns
        // null), or a line reads "quit" apart from surrounding spaces.
        while (!Runtime.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            // Each command runs in its own try, so a bad line only prints an error and the loop
            // goes on. A bad line can be a missing word, which makes w[n] throw, a number that
            // won't parse, or an unknown path.
            try { Execute(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
        return 0;
    }

    /// <summary>Runs one typed command line; the tests use the same entry.</summary>
    public static void Execute(string line)
    {
        List<string> words = Split(line);
        // Blank lines yield no words and are skipped. A first word beginning with '#' makes the
        // whole line a comment.
        if (words.Count > 0 && !words[0].StartsWith("#")) Run(words);
    }

    static List<string> Split(string line)
    {
        var words = new List<string>();
        var current = new StringBuilder();
        // quoted flips at each double quote, and the quote itself is never kept. any records that
        // a word has begun, so an empty quoted pair still yields a word. For example, guiset name
        // "" gives the words guiset, name and an empty string.
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) words.Add(current.ToString());
                current.Clear(); any = false;
            }
            else { current.Append(c); any = true; }
        }
        // This flushes the last word, which has no whitespace after it.
        if (any) words.Add(current.ToString());
        return words;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the machine's locale is.
    /// </summary>
    static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

    static void Run(List<string> w)
    {
        switch (w[0])
        {
            case "frames": Runtime.Frames(int.Parse(w[1])); break;
            case "key": Input.PressKey(Key(w[1])); break;
            case "hold": Input.SetKey(Key(w[1]), true); break;
            case "release": Input.SetKey(Key(w[1]), false); break;
            case "mouse": Input.MoveMouse(F(w[1]), F(w[2])); break;
            case "wheel": Input.SetWheel(F(w[1])); break;
            case "mousebutton": Input.SetMouseButton(int.Parse(w[1]), w[2] == "down"); break;
            case "click": Input.Click(Find(w[1])); break;
            case "pad": Pad(w); break;
            // The second word is optional and defaults to 0.
            case "gui": GUI.QueueClick(w[1], w.Count > 2 ? int.Parse(w[2]) : 0); break;
            case "guiset": GUI.QueueSet(w[1], w.Count > 2 ? w[2] : ""); break;
            case "room": Network.AddRemoteRoom(w[1], int.Parse(w[2]), int.Parse(w[3]), w[4], w.Count > 5 ? w[5] : ""); break;
            case "peer": Peer(w); break;
            case "level": Application.LoadLevel(w[1]); Runtime.Frame(); break;
            case "dump": Console.Write(Dump()); break;
            case "inspect": Console.Write(Inspect(Find(w[1]))); break;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
    }

    /// <summary>
    /// The key name is matched ignoring case, so "uparrow" gives KeyCode.UpArrow.
    /// </summary>
    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    static void Pad(List<string> w)
    {
        int index = int.Parse(w[1]);
        // Besides connect, disconnect, stick and trigger, any other word is taken as a button
        // name. For a button, w[3] equal to "down" presses it and any other word releases it.
        switch (w[2])
        {
            case "connect": GamePad.Connect(index, true); break;
            case "disconnect": GamePad.Connect(index, false); break;
            // "left" selects the left stick or trigger, and any other word selects the right one.
            case "stick": GamePad.SetStick(index, w[3] == "left", F(w[4]), F(w[5])); break;
            case "trigger": GamePad.SetTrigger(index, w[3] == "left", F(w[4])); break;
            default: GamePad.SetButton(index, w[2], w[3] == "down"); break;
        }
    }

    static void Peer(List<string> w)
    {
        switch (w[1])
        {
            case "join": Console.WriteLine("peer " + Network.RemotePlayerJoin() + " joined"); break;
            case "leave": Network.RemotePlayerLeave(int.Parse(w[2])); break;
            case "drop": Network.RemoteServerDrop(); break;
            // All words after the method name are passed as the call's arguments.
            case "rpc": Network.RemoteRPC(int.Parse(w[2]), w[3], w.Skip(4).ToArray()); break;
            case "instantiate":
                Network.RemoteInstantiate(FindPrefab(w[2]), int.Parse(w[3]), int.Parse(w[4]), new Vector3(F(w[5]), F(w[6]), F(w[7])));
                break;
            case "state": Network.RemoteState(int.Parse(w[2]), w.Skip(3).ToArray()); break;
            default: Console.WriteLine("unknown peer command: " + w[1]); break;
        }
    }

    /// <summary>The object at PATH: names from the root down, `#N` after a name picks the N-th of that name.</summary>
    public static GameObject Find(string path)
    {
        // The search starts among the root objects. After each path part, it moves to the found
        // object's children.
        IEnumerable<Transform> level = Runtime.LiveObjects().Where(g => g.transform.parent == null).Select(g => g.transform);
        Transform found = null;
        foreach (string part in path.Split('/'))
        {
            string name = part;
            // Using LastIndexOf with hash > 0 means only a suffix such as "Obstacle#2" selects by
            // count, while a leading '#' stays part of the name.
            int nth = 1, hash = part.LastIndexOf('#');
            if (hash > 0) { name = part.Substring(0, hash); nth = int.Parse(part.Substring(hash + 1)); }
            // If nth is 0 or negative, Skip receives a value of zero or less and skips nothing, so
            // the first match is taken.
            found = level.Where(t => t.name == name).Skip(nth - 1).FirstOrDefault();
            if (found == null) throw new ArgumentException("no object at " + path);
            // Enumerating a Transform walks its direct children, so the next part is looked up one
            // level down.
            level = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    /// <summary>A prefab held in a serialized field of a scene script, found by its name.</summary>
    static GameObject FindPrefab(string name)
    {
        // This scans every instance field, private ones of base classes included, of every
        // component of every live object. The first GameObject value that matches the name, has no
        // parent and is inactive in the hierarchy is returned.
        foreach (GameObject go in Runtime.LiveObjects())
            foreach (Component c in go.GetComponents<Component>())
                for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is GameObject p && p.name == name && p.transform.parent == null && !p.activeInHierarchy)
                            return p;
        throw new ArgumentException("no prefab named " + name);
    }

    /// <summary>
    /// This builds the same slash-separated form that Find accepts, without the #N suffix.
    /// </summary>
    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>What the screen shows: active objects, 3D texts, GUITexts and the IMGUI controls of the last frame.</summary>
    public static string Dump()
    {
        var sb = new StringBuilder();
        sb.AppendLine("level " + Application.loadedLevelName + ", time " + Time.time.ToString("F2") + "s");
        sb.AppendLine("screen " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed")
            + ", vsync " + QualitySettings.vSyncCount + ", antialiasing " + QualitySettings.antiAliasing);
        var active = Runtime.LiveObjects().Where(g => g.activeInHierarchy).ToList();
        sb.AppendLine("objects:");
        // An object is left out when it has a Renderer and its parent holds a my3DText, so a
        // text's rendered children don't each take a line. The text itself appears under "texts:".
        foreach (GameObject go in active.Where(g => g.transform.parent == null || g.GetComponent<Renderer>() == null || g.transform.parent.GetComponent<my3DText>() == null))
            sb.AppendLine("  " + PathOf(go.transform) + " " + go.transform.position);
        sb.AppendLine("texts:");
        foreach (GameObject go in active)
        {
            my3DText t = go.GetComponent<my3DText>();
            if (t != null) sb.AppendLine("  " + PathOf(go.transform) + ": \"" + t.Text + "\" " + t.TextColor);
            GUIText g = go.GetComponent<GUIText>();
            if (g != null && g.enabled) sb.AppendLine("  " + PathOf(go.transform) + " (GUIText): \"" + g.text + "\"");
        }
        sb.AppendLine("gui:");
        int n = 1;
        // The controls are numbered from 1 in the order they were recorded in the last frame.
        foreach (var c in GUI.lastFrame) sb.AppendLine("  #" + n++ + " " + c);
        return sb.ToString();
    }

    /// <summary>Every field of every component of the object.</summary>
    public static string Inspect(GameObject go)
    {
        var sb = new StringBuilder();
        sb.AppendLine(PathOf(go.transform) + " active " + go.activeSelf + " tag " + go.tag + " layer " + go.layer);
        foreach (Component c in go.GetComponents<Component>())
        {
            // Only Behaviours can be disabled; other components never show the marker.
            sb.AppendLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            // DeclaredOnly, applied at each level of the type chain, also picks up private fields
            // of base classes. The walk stops at Component, so fields of Component and its bases
            // are not listed.
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    sb.AppendLine("    " + f.Name + " = " + Show(f.GetValue(c)));
        }
        return sb.ToString();
    }

    static string Show(object v) { return Show(v, 0); }
    static string Show(object v, int depth)
    {
        if (v == null) return "null";
        if (v is string s) return "\"" + s + "\"";
        // A destroyed Unity object is still a non-null reference but tests false, so it is shown
        // as destroyed rather than by its name.
        if (v is UnityEngine.Object o) return o ? o.name + " (" + o.GetType().Name + ")" : "null (destroyed)";
        // This check must follow the string case, since a string is also IEnumerable. Only the
        // first 12 elements are shown, and the depth is not raised for them.
        if (v is System.Collections.IEnumerable e)
            return "[" + string.Join(", ", e.Cast<object>().Take(12).Select(x => Show(x, depth))) + "]";
        // The game's and the pad library's structs and plain classes show their fields.
        Type t = v.GetType(), owner = t.GetMethod("ToString", Type.EmptyTypes).DeclaringType;
        // Fields are expanded only for types outside the core library that keep object's or
        // ValueType's ToString and are not delegates. The depth limit of 5 bounds the recursion
        // when objects refer to each other.
        if (depth < 5 && !(v is Delegate) && t.Assembly != typeof(object).Assembly && (owner == typeof(object) || owner == typeof(ValueType)))
            return "{" + string.Join(", ", t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(f => f.Name + "=" + Show(f.GetValue(v), depth + 1))) + "}";
        // Anything else, including types with their own ToString and objects nested past the depth
        // limit, prints through ToString.
        return v.ToString();
    }
}
