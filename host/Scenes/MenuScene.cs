// The `guiTemp` level (1) as its scene file would hold it: the camera, OnlineManager, GuiTemp, the
// music and every menu of the 3D-text interface with the children, prefabs and fields their scripts
// look up. All menus face the one fixed camera around the origin (LocalPlay, BrowseRooms and
// RoomMenu place their objects in world space there); only one menu is active at a time.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class MenuScene
{
    internal static readonly Color ControlColor = new Color(1f, 0.5f, 0f, 1f);
    internal static readonly Color LabelColor = new Color(0.6f, 0.8f, 1f, 1f);

    /// <summary>The menu roots, made first since the menus point at each other.</summary>
    internal static GameObject mainMenu, localPlay, options, inputs, onlinePlay, createRoom, browseRooms, matchmaking, roomMenu;

    public static void Build()
    {
        Common.Persistent();
        GameObject camera = Assets.Obj("Main Camera", null, new Vector3(0f, 0f, -20f), typeof(Camera));
        camera.tag = "MainCamera";
        // OnlineManager's view is made first, so it gets the first scene view id.
        Assets.Obj("OnlineManager", null, null, typeof(NetworkView), typeof(OnlineManager));
        BuildMusic();

        mainMenu = Assets.Obj("Main Menu");
        localPlay = Assets.Obj("Local Play");
        options = Assets.Obj("Options");
        inputs = Assets.Obj("Inputs");
        onlinePlay = Assets.Obj("Online Play");
        createRoom = Assets.Obj("Create Room");
        browseRooms = Assets.Obj("Browse Rooms");
        matchmaking = Assets.Obj("Matchmaking");
        // RoomMenu starts active: its Awake reopens it after a network match, else hides it.
        roomMenu = Assets.Obj("Room Menu");
        foreach (GameObject menu in new[] { localPlay, options, inputs, onlinePlay, createRoom, browseRooms, matchmaking })
            menu.SetActive(false);

        BuildGuiTemp();
        BuildMainMenu();
        BuildLocalPlay();
        BuildOptions();
        BuildInputs();
        OnlineMenus.Build();
    }

    static void BuildMusic()
    {
        GameObject music = Assets.Obj("Music", null, null, typeof(AudioSource), typeof(AudioSource));
        // The loop's source loops and starts silent; LoopWithIntro turns it up.
        AudioSource loop = music.GetComponents<AudioSource>()[1];
        loop.loop = true;
        loop.volume = 0f;
        music.AddComponent<LoopWithIntro>().Set("_intro", Assets.Clip("MenuIntro", 8f)).Set("_loop", Assets.Clip("MenuLoop", 32f));
    }

    static void BuildGuiTemp()
    {
        var numbers = new Texture[5];
        for (int i = 0; i < numbers.Length; i++) numbers[i] = Assets.Texture("Number" + (i + 1));
        Assets.Obj("GuiTemp", null, null, typeof(NetworkView)).AddComponent<GuiTemp>()
            .Set("_keyboardModel", Assets.Texture("KeyboardModel")).Set("_gamePadModel", Assets.Texture("GamePadModel"))
            .Set("_numbers", numbers).Set("_firstMenu", mainMenu);
    }

    static void BuildMainMenu()
    {
        Transform t = mainMenu.transform;
        Label("Title", t, new Vector3(-4f, 6f, 0f), "main menu", 1.5f);
        var controls = new List<GUIControl>
        {
            Button("Local", t, new Vector3(-3f, 3f, 0f), "local", "Local"),
            Button("Online", t, new Vector3(-3f, 1.5f, 0f), "online", "Online"),
            Button("Options", t, new Vector3(-3f, 0f, 0f), "options", "Options"),
            Button("Inputs", t, new Vector3(-3f, -1.5f, 0f), "inputs", "Inputs"),
            Button("Quit", t, new Vector3(-3f, -3f, 0f), "quit", "Quit"),
        };
        mainMenu.AddComponent<FirstMenu>().Set("_controls", controls).Set("_localPlay", localPlay)
            .Set("_onlinePlay", onlinePlay).Set("_options", options).Set("_inputs", inputs);
    }

    static void BuildLocalPlay()
    {
        GameObject shipDisplay = Assets.Quad("ShipDisplay");
        shipDisplay.transform.localScale = new Vector3(3f, 3f, 1f);
        GameObject selector = Assets.Quad("Selector");
        selector.transform.localScale = new Vector3(3.6f, 3.6f, 1f);
        selector.GetComponent<Collider>().enabled = false;

        var colors = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.white };
        var panels = new GameObject[5];
        for (int i = 0; i < 5; i++)
            panels[i] = PlayerPanel(i < 4 ? "Pad" + (i + 1) : "Mouse", localPlay.transform, new Vector3(-12f + 6f * i, -7f, 0f));

        localPlay.AddComponent<LocalPlay>().Set("_shipDisplayPrefab", Assets.Prefab(shipDisplay))
            .Set("_interogationMark", Assets.Texture("QuestionMark")).Set("_selectorPrefab", Assets.Prefab(selector))
            .Set("_firstMenu", mainMenu).Set("_playerColors", colors).Set("_playerStats", panels);
    }

    /// <summary>One player's stat panel: the names LocalPlay looks up under it.</summary>
    static GameObject PlayerPanel(string name, Transform parent, Vector3 position)
    {
        GameObject panel = Assets.Obj(name, parent, position);
        Transform t = panel.transform;
        Assets.Text("ShipName", t, new Vector3(0f, 3.5f, 0f), "ship", Color.white, 0.5f, TextAlign.Center);
        Plane("Ship", t, new Vector3(0f, 2.2f, 0f), 1.6f);
        string[] stats = { "Life", "Speed", "Rate", "Dmg" };
        for (int s = 0; s < stats.Length; s++)
        {
            GameObject stat = Assets.Obj(stats[s], t, new Vector3(-2.6f, 0.8f - 0.6f * s, 0f));
            Plane("Value", stat.transform, new Vector3(4.1f, 0f, 0f), 1f).transform.localScale = new Vector3(2.4f, 0.3f, 1f);
            Assets.Text("Label", stat.transform, Vector3.zero, stats[s].ToLower(), Color.white, 0.4f);
        }
        Arrow("TeamLeft", t, new Vector3(-1.8f, 2.2f, 0f), false, 0.6f);
        Arrow("TeamRight", t, new Vector3(1.8f, 2.2f, 0f), true, 0.6f);
        Assets.Text("OK", t, new Vector3(0f, -1.9f, 0f), "ok", Color.green, 0.5f, TextAlign.Center);
        Assets.Text("Select", t, new Vector3(0f, -2.6f, 0f), "select ship", Color.white, 0.3f, TextAlign.Center);
        return panel;
    }

    static void BuildOptions()
    {
        Transform t = options.transform;
        string[] labels = { "quality", "antialiasing", "vsync", "grid", "resolution", "fullscreen" };
        string[] names = { "Quality", "AntiAliasing", "VSync", "Grid", "Resolution", "Fullscreen" };
        string[] changes = { "QualityChanged", "AntiAliasingChanged", "VSyncChanged", "GridChanged", "ResolutionChanged", "FullscreenChanged" };
        var values = new[]
        {
            new List<string> { "low", "medium", "high", "ultra", "custom" },
            new List<string> { "none", "aa2x", "aa4x", "aa8x" },
            new List<string> { "none", "everyframe", "frame2" },
            new List<string> { "low", "medium", "high", "ultra" },
            new List<string> { Screen.width + "x" + Screen.height },
            new List<string> { "off", "on" },
        };
        var controls = new List<GUIControl>();
        for (int i = 0; i < names.Length; i++)
        {
            float y = 4.5f - 1.5f * i;
            Label(names[i] + "Label", t, new Vector3(-13f, y, 0f), labels[i], 0.8f);
            controls.Add(Selector(names[i], t, new Vector3(4f, y, 0f), values[i], changes[i]));
        }
        controls.Add(Button("Back", t, new Vector3(-3f, -5.5f, 0f), "back", "Back"));

        Common.SaveInterface(options);
        options.AddComponent<Options>().Set("_controls", controls).Set("_firstMenu", mainMenu)
            .Set("_graphicQuality", controls[0]).Set("_antiAliasing", controls[1]).Set("_vSync", controls[2])
            .Set("_gridQuality", controls[3]).Set("_resolution", controls[4]).Set("_fullscreen", controls[5]);
    }

    /// <summary>The settings file under Application.persistentDataPath (game2's GraphicManager reads the same).</summary>

    static void BuildInputs()
    {
        Transform t = inputs.transform;
        Label("Title", t, new Vector3(-4f, 6f, 0f), "inputs", 1.5f);
        string[] lines =
        {
            "move: arrows or left stick",
            "aim: mouse or right stick",
            "shoot: left click or right stick",
            "throw ball: left click or right trigger",
            "bonus: right click or left trigger",
            "pause: escape or start",
        };
        for (int i = 0; i < lines.Length; i++)
            Label("Line" + (i + 1), t, new Vector3(-13f, 3.5f - 1.2f * i, 0f), lines[i], 0.7f);
        GUIButton back = Button("Back", t, new Vector3(-3f, -5.5f, 0f), "back", "Back");
        inputs.AddComponent<Inputs>().Set("_back", back).Set("_firstMenu", mainMenu);
    }

    // ---- controls, as the scene's control prefabs are made ----

    /// <summary>A 3D-text label.</summary>
    internal static my3DText Label(string name, Transform parent, Vector3 position, string text, float size, TextAlign align = TextAlign.Left)
    {
        return Assets.Text(name, parent, position, text, LabelColor, size, align);
    }

    /// <summary>A quad without collider, for art the mouse does not hit.</summary>
    internal static GameObject Plane(string name, Transform parent, Vector3 position, float scale)
    {
        GameObject go = Assets.Quad(name, parent, position);
        go.transform.localScale = new Vector3(scale, scale, 1f);
        go.GetComponent<Collider>().enabled = false;
        return go;
    }

    /// <summary>A clickable arrow quad that sends Left or Right to its parent object.</summary>
    internal static GUILeftRightSelectorArrow Arrow(string name, Transform parent, Vector3 position, bool right, float scale)
    {
        GameObject go = Assets.Quad(name, parent, position);
        go.transform.localScale = new Vector3(scale, scale, 1f);
        go.transform.localRotation = Quaternion.Euler(0f, 0f, right ? 0f : 180f);
        System.Type arrowType = typeof(GUILeftRightSelectorArrow).GetNestedType("Arrow", BindingFlags.NonPublic);
        return go.AddComponent<GUILeftRightSelectorArrow>().Set("_type", System.Enum.Parse(arrowType, right ? "Right" : "Left"));
    }

    /// <summary>
    /// A GUIButton: a collider on the control, which is scaled by half so its text's letters lie two
    /// units apart as the collider's size expects, the focus ball and the text.
    /// </summary>
    internal static GUIButton Button(string name, Transform parent, Vector3 position, string text, string onClick, bool enabled = true)
    {
        GameObject go = Assets.Obj(name, parent, position, typeof(BoxCollider));
        go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        Plane("GUI Ball", go.transform, new Vector3(-2f, 0f, 0f), 1f);
        Assets.Text("Text", go.transform, Vector3.zero, text, ControlColor, 2f);
        return go.AddComponent<GUIButton>().Set("_text", text).Set("_onClick", onClick).Set("_color", ControlColor)
            .Set("_isGUIEnabled", enabled);
    }

    /// <summary>A GUILeftRightSelector: centred text, letters 0.8 apart as its collider expects, and its two arrows.</summary>
    internal static GUILeftRightSelector Selector(string name, Transform parent, Vector3 position, List<string> values, string onChange)
    {
        GameObject go = Assets.Obj(name, parent, position, typeof(BoxCollider));
        Assets.Text("Text", go.transform, Vector3.zero, values[0], ControlColor, 0.8f, TextAlign.Center);
        Arrow("LeftArrow", go.transform, Vector3.zero, false, 0.6f);
        Arrow("RightArrow", go.transform, Vector3.zero, true, 0.6f);
        return go.AddComponent<GUILeftRightSelector>().Set("_values", values).Set("_selected", 0).Set("_onChange", onChange)
            .Set("_color", ControlColor);
    }

    /// <summary>A GUITextField: pivot at its top-left corner, borders, background, cursor and the text it scales to half.</summary>
    internal static GUITextField TextField(string name, Transform parent, Vector3 position, bool password)
    {
        GameObject go = Assets.Obj(name, parent, position, typeof(BoxCollider));
        Transform t = go.transform;
        foreach (string border in new[] { "Left", "Right", "Top", "Bottom" })
        {
            GameObject b = Plane(border, t, Vector3.zero, 1f);
            b.GetComponent<Renderer>().sharedMaterial = Assets.Material("FieldBorder");
            if (border == "Left" || border == "Right") b.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        }
        Plane("Background", t, new Vector3(0f, 0f, 0.01f), 1f);
        Plane("Cursor", t, Vector3.zero, 1f).transform.localScale = new Vector3(0.1f, 1f, 1f);
        t.Find("Cursor").gameObject.SetActive(false);
        Assets.Text("Text", t, Vector3.zero, "", ControlColor, 2f);
        return go.AddComponent<GUITextField>().Set("_passwordMode", password).Set("_fieldSize", new Vector2(9f, 1f))
            .Set("_fontSize", 1f).Set("_maxLength", 9);
    }
}
