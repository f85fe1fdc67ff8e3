/*
 * Tests that drive game scripts through the GameTest harness: they load levels or build small
 * scenes, step frames with typed commands or Runtime.Frame, feed touches and clicks, then check
 * logs, textures, meshes, paths and positions. The screenshot tests run inside WithDocuments,
 * which points HOME at a temporary folder, read the logged file name through Shots, and poll for
 * the finished file with WaitForPng. Several tests read private fields through Serializer.Get or
 * reflection, and Stick clears the joysticks' static list before each stick is made.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh game from the GameTest constructor and Dispose, and tests never run in
/// parallel, which matters because WithDocuments changes process-wide environment variables.
/// </summary>
public class ScriptTests : GameTest
{
    // Runs the body with the documents folder in a temporary home (.NET on Linux reads HOME, XDG config).
    static void WithDocuments(Action<string> body)
    {
        // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder
        // name.
        string home = Path.Combine(Path.GetTempPath(), "shots-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        // Old values are kept, null when unset; setting a variable back to null removes it, so an
        // unset variable goes back to unset.
        string[] names = { "HOME", "XDG_CONFIG_HOME" }, old = names.Select(Environment.GetEnvironmentVariable).ToArray();
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // Only Documents is created here, so the body's G.O.D.S folder exists only if the game
        // makes it.
        try { body(Path.Combine(home, "Documents", "G.O.D.S")); }
        finally
        {
            // The variables are restored before the recursive delete, which also removes any
            // screenshots written under the home folder.
            for (int i = 0; i < 2; i++) Environment.SetEnvironmentVariable(names[i], old[i]);
            Directory.Delete(home, true);
        }
    }

    // The one PNG in the folder once the pool thread has written it whole.
    static byte[] WaitForPng(string folder)
    {
        // There are up to 400 checks 10 ms apart, about four seconds; the sleep sits in the
        // increment, so the first check runs at once.
        for (int i = 0; i < 400; i++, Thread.Sleep(10))
        {
            // The folder may not exist yet, because the writing thread can still be behind the log
            // line.
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            if (files.Length != 1) continue;
            byte[] b = File.ReadAllBytes(files[0]);
            // A PNG ends with the IEND chunk type and then a 4-byte CRC, so "IEND" 8 bytes from
            // the end shows the file is complete; a partly written file fails this and polling
            // goes on.
            if (b.Length > 20 && Encoding.ASCII.GetString(b, b.Length - 8, 4) == "IEND") return b;
        }
        throw new TimeoutException("no screenshot in " + folder);
    }

    /// <summary>
    /// Vectors and colours both convert to Vector4, so one 0.01 distance tolerance serves positions
    /// and colours alike.
    /// </summary>
    static void Near(Vector4 expected, Vector4 actual) { Assert.True(Vector4.Distance(expected, actual) < 0.01f, expected + " != " + actual); }

    /// <summary>
    /// Screenshot log lines are found by the "GODS-" prefix of the file name.
    /// </summary>
    static string[] Shots() { return Runtime.Logs.Where(l => l.Contains("GODS-")).ToArray(); }

    [Fact]
    public void SpaceOnTheKeyboardShipWritesAPngInTheScreenshotFolder()
    {
        WithDocuments(folder =>
        {
            Load("guiTemp");
            // Space is pressed only after 70 frames have passed since Return.
            Run("frames 2", "click \"Main Menu/Local\"", "frames 2", "click \"Local Play/Mouse/TeamLeft\"", "frames 2", "key Return", "frames 70",
                "key Space", "frames 1");
            // Single fails on zero or several log lines; the pattern needs the folder, a '/' and a
            // time with AM or PM.
            Assert.Matches("^" + Regex.Escape(folder + "/") + @"GODS-\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d-[AP]M\.png$", Shots().Single());
            // The log line comes before the file is whole, so the bytes are polled for.
            byte[] png = WaitForPng(folder);
            // The PNG signature, then 1280x720 in the header.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 5, 0, 0, 0, 2, 208 }, png.Take(24));
        });
    }

    [Fact]
    public void APadStickClickTakesAScreenshotAtMostOnceASecond()
    {
        WithDocuments(folder =>
        {
            // The pad is connected before the level loads.
            Run("pad 0 connect");
            Load("guiTemp");
            Run("frames 2", "click \"Main Menu/Local\"", "frames 2", "pad 0 a down", "frames 1", "pad 0 a up", "frames 2",
                "pad 0 left down", "frames 1", "pad 0 left up", "key Return", "frames 40", "pad 0 leftstick down", "frames 2");
            // The first left-stick click yields no screenshot log.
            Assert.Empty(Shots());
            // These clicks come about 32 frames apart, and together they must leave exactly one
            // log line.
            Run("pad 0 leftstick up", "frames 30", "pad 0 leftstick down", "frames 2", "pad 0 leftstick up", "frames 30",
                "pad 0 rightstick down", "frames 2");
            Assert.Single(Shots());
            // Waiting here lets the write finish before WithDocuments deletes the folder.
            WaitForPng(folder);
        });
    }

    [Fact]
    public void MusicPlaysTheIntroThenTheLoopAfterItAtFullVolume()
    {
        Load("guiTemp");
        AudioSource[] music = Find("Music").GetComponents<AudioSource>();
        // Load has already run one frame, and by then only the intro has played.
        Assert.Equal(new[] { "play MenuIntro on Music" }, AudioSource.played);
        Run("frames 3");
        // The second source's volume is 0 after three more frames and reaches 1 on the fourth.
        Assert.Equal(0f, music[1].volume);
        Run("frames 1");
        Assert.Equal(1f, music[1].volume);
        // Counting Load's frame, 479 frames pass with no loop, and by frame 481 the loop is the
        // last thing played.
        Run("frames 474");
        Assert.DoesNotContain("play MenuLoop on Music", AudioSource.played);
        Run("frames 2");
        Assert.Equal("play MenuLoop on Music", AudioSource.played.Last());

        // Switching levels plays the match intro, and the second source's volume is 1 again four
        // frames later.
        Run("level game2", "frames 4");
        Assert.Contains("play MatchIntro on Music", AudioSource.played);
        Assert.Equal(1f, Find("Music").GetComponents<AudioSource>()[1].volume);
    }

    [Fact]
    public void FpsDisplayShowsFramesPerSecondOrMemory()
    {
        Load("game2");
        Run("frames 1");
        GUIText text = Find("FPS").GetComponent<GUIText>();
        // One frame gives "59" in the frames-per-second mode.
        Assert.Equal("59", text.text);
        Find("FPS").GetComponent<FPSDisplay>().fps = false;
        Run("frames 1");
        // With fps off, the text becomes three lines joined by CRLF, with allocated and reserved
        // memory of at least 1 MB.
        Assert.Matches(@"^Allocated : [1-9]\d*MB\r\nReserved : [1-9]\d*MB\r\nUnused : \d+MB$", text.text);
    }

    // A stick as a scene holds it; the sticks' shared list starts empty as in a fresh game.
    static Joystick Stick(string name, float x)
    {
        // Reflection sets the private static list to null; it runs for each stick made.
        typeof(Joystick).GetField("_joysticks", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var go = new GameObject(name);
        // x and y act as screen fractions: 0.25 and 0.5 on 1280x720 give the centre 320,360.
        go.transform.position = new Vector3(x, 0.5f, 0f);
        go.AddComponent<GUITexture>().pixelInset = new Rect(-16f, -16f, 32f, 32f);
        return go.AddComponent<Joystick>();
    }

    static Touch T(float x, float y, TouchPhase phase = TouchPhase.Moved) { return new Touch { position = new Vector2(x, y), phase = phase }; }

    /// <summary>
    /// One frame runs after the touches are set, so the sticks read them.
    /// </summary>
    static void Touches(params Touch[] touches) { Input.SetTouches(touches); Runtime.Frame(); }

    [Fact]
    public void TouchStickFollowsItsFingerCappedAtTheRadius()
    {
        // Centres at 320,360 and 960,360 on the 1280x720 screen; radius 20.
        Joystick left = null, right = null;
        Runtime.Build(() => { left = Stick("Left", 0.25f); right = Stick("Right", 0.75f); });
        // This touch is 25 px from the centre, beyond the radius of 20, and the stick stays at
        // rest.
        Touches(T(345f, 360f));
        Assert.Equal(Vector2.zero, left.position);
        Touches(T(330f, 360f, TouchPhase.Began));
        // 10 px over a radius of 20 gives 0.5.
        Assert.Equal(new Vector2(0.5f, 0f), left.position);
        Touches(T(350f, 400f));
        // The offset (30,40) has length 50; capped to 20 it is (12,16), or (0.6,0.8) as a fraction
        // of the radius.
        Near(new Vector2(0.6f, 0.8f), left.position);
        // The texture moves by the capped offset: -16+12 = -4 and -16+16 = 0.
        Assert.Equal(new Rect(-4f, 0f, 32f, 32f), left.GetComponent<GUITexture>().pixelInset);
        Assert.Equal(Vector2.zero, right.position);
        Touches(T(350f, 400f, TouchPhase.Ended));
        // Ending the touch resets both the position and the texture inset.
        Assert.Equal(Vector2.zero, left.position);
        Assert.Equal(new Rect(-16f, -16f, 32f, 32f), left.GetComponent<GUITexture>().pixelInset);
        Touches(T(330f, 360f, TouchPhase.Began));
        // The finger vanishing with no Ended phase also releases the stick.
        Touches();
        Assert.Equal(Vector2.zero, left.position);
    }

    [Fact]
    public void TouchSticksKeepTheirOwnFingersWhenIndexesShift()
    {
        Joystick left = null, right = null;
        Runtime.Build(() => { left = Stick("Left", 0.25f); right = Stick("Right", 0.75f); });
        // Index 0 is free; index 1 is 10 px from the left centre and index 2 is 5 px from the
        // right one.
        Touches(T(640f, 100f), T(330f, 360f), T(965f, 360f));
        Touches(T(640f, 100f), T(700f, 360f), T(1000f, 360f));
        // Offsets of 380 and 40 px both cap to full right.
        Assert.Equal(new[] { Vector2.right, Vector2.right }, new[] { left.position, right.position });
        // The free touch lifts: both fingers, out of their circles, shift down one index; the right one jumped farther
        // than the left one is from its last place, yet each stick keeps its own.
        Touches(T(700f, 360f), T(1200f, 650f));
        Assert.Equal(new object[] { 0, 1 }, new[] { left, right }.Select(j => Serializer.Get(j, "_fingerId")));
        // The right offset (240,290) has length about 376, so y ≈ 290/376 ≈ 0.77.
        Assert.True(right.position.y > 0.7f);
        Touches(T(700f, 360f), T(1200f, 650f, TouchPhase.Ended));
        // Only the right finger ends; the left one is still 380 px right of its centre.
        Assert.Equal(new[] { Vector2.right, Vector2.zero }, new[] { left.position, right.position });
    }

    static Material Mat() { return new Material(Shader.Find("Diffuse")); }

    /// <summary>
    /// The listed component types are added when the object is made, before the renderer.
    /// </summary>
    static GameObject Rendered(string name, Material material, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    [Fact]
    public void GridsBuildTheirMeshAndTextures()
    {
        Material shared = Mat(), spring = Mat(), tiled = Mat();
        GridMesh mesh = null;
        Runtime.Build(() =>
        {
            mesh = Rendered("Mesh", shared).AddComponent<GridMesh>().Set("gridHeight", 3).Set("gridWidth", 4).Set("scale", 2f);
            Rendered("Spring", spring, typeof(newGrid));
            Rendered("Tiled", tiled, typeof(SetGrid)).GetComponent<SetGrid>().Set("X", 3).Set("Y", 2);
        });
        Runtime.Frame();

        Mesh m = mesh.GetComponent<MeshFilter>().sharedMesh;
        // A 4x3 vertex grid has 12 vertices and 3·2 quads, and two triangles each give 6·2·3 = 36
        // indices.
        Assert.Equal(new[] { 12, 36 }, new[] { m.vertices.Length, m.triangles.Length });
        // Index 9 is 2·4+1, and with scale 2 the test expects x = 2·2 and z = 1·2.
        Assert.Equal(new Vector3(4f, 0f, 2f), m.vertices[9]);
        // The first quad pairs vertices 0,1 with 4,5, so rows are 4 apart.
        Assert.Equal(new[] { 0, 1, 5, 5, 4, 0 }, m.triangles.Take(6));
        var disp = (Texture2D)shared.GetTexture("_DispTex");
        // The displacement texture has one pixel per vertex, and setPixel writes into that same
        // texture.
        Assert.Equal(new[] { 4, 3 }, new[] { disp.width, disp.height });
        mesh.setPixel(3, 2, Color.red);
        Assert.Equal(Color.red, disp.GetPixel(3, 2));

        var grid = (Texture2D)spring.mainTexture;
        Assert.Equal(201, grid.width);
        Assert.Equal(new[] { Color.white, Color.white, Color.black }, new[] { grid.GetPixel(4, 2), grid.GetPixel(2, 4), grid.GetPixel(2, 2) });
        Runtime.Frame();
        // Another frame keeps the same texture object rather than making a new one.
        Assert.Same(grid, spring.mainTexture);

        // The renderer ends with a material scaled 3x2 while the original keeps scale one, so the
        // scale goes onto a different material.
        Assert.Equal(new Vector2(3f, 2f), GameObject.Find("Tiled").GetComponent<Renderer>().sharedMaterial.mainTextureScale);
        Assert.Equal(Vector2.one, tiled.mainTextureScale);
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    [Fact]
    public void ClickedPointIsReachedAroundAWallWhileItsPathIsDrawn()
    {
        GridPlayer2D player = null;
        LineRenderer line = null;
        Runtime.Build(() =>
        {
            // An orthographic camera 5 units high: 72 pixels make a unit.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>().orthographic = true;
            // The floor lies behind at z = 1 and the wall spans x 1.5 to 2.5 and y -1.5 to 1.5.
            Box("Floor", new Vector3(0f, 0f, 1f), new Vector3(12f, 12f, 1f));
            Box("Wall", new Vector3(2f, 0f, 0f), new Vector3(1f, 3f, 1f));
            player = new GameObject("Player") { tag = "Player" }.AddComponent<GridPlayer2D>();
            line = new GameObject("Line").AddComponent<LineRenderer>();
            line.gameObject.AddComponent<Lines>();
        });
        // 288 px at 72 a unit is 4 units, the x of the expected end point.
        Run("frames 1", "mouse 288 0", "mousebutton 0 down", "frames 1", "mousebutton 0 up");
        Near(new Vector3(4f, 0f, 0f), player.Path.Last());
        // No path point may fall inside a margin around the wall.
        Assert.DoesNotContain(player.Path, p => p.x > 1f && p.x < 3f && Mathf.Abs(p.y) < 2f);
        Assert.Equal(player.Path.Count, line.positionCount);
        // The drawn line sits one unit above the path.
        Assert.Equal(player.Path[0] + Vector3.up, line.GetPosition(0));
        // A click beyond the floor hits nothing and keeps the path.
        Run("mouse 200 0", "mousebutton 0 down", "frames 1", "mousebutton 0 up");
        Near(new Vector3(4f, 0f, 0f), player.Path.Last());
        // After 120 frames the player has arrived, and both the path and the line are cleared.
        Run("frames 120");
        Near(new Vector3(4f, 0f, 0f), player.transform.position);
        Assert.Empty(player.Path);
        Assert.Equal(0, line.positionCount);
    }

    [Fact]
    public void SimpleAIReplansToItsPlayerEverySecond()
    {
        SimpleAI ai = null;
        GameObject target = null;
        Runtime.Build(() =>
        {
            target = new GameObject("Target");
            target.transform.position = new Vector3(0f, 0f, 20f);
            ai = new GameObject("AI").AddComponent<SimpleAI>().Set("player", target);
        });
        Run("frames 1");
        Assert.Equal(new Vector3(0f, 0f, 20f), ai.Path.Last());
        target.transform.position = new Vector3(-20f, 0f, 20f);
        // After 30 frames the path still ends at the old place, though the AI has moved more than
        // 2 units.
        Run("frames 30");
        Assert.Equal(new Vector3(0f, 0f, 20f), ai.Path.Last());
        Assert.True(ai.transform.position.z > 2f);
        // By 61 frames the path ends at the moved target.
        Run("frames 31");
        Assert.Equal(target.transform.position, ai.Path.Last());
    }

    static Camera Cam(string name, Color background, float depth)
    {
        return new GameObject(name).AddComponent<Camera>().Set("clearFlags", CameraClearFlags.SolidColor).Set("backgroundColor", background).Set("depth", depth);
    }

    [Fact]
    public void BlurShrinksTheOtherCamerasAndAveragesItsImage()
    {
        // At 32x18, the other camera's quarter-size rect is 8 by 4.5, which ends as 4.
        Screen.SetResolution(32, 18, false);
        blur effect = null;
        Camera other = null;
        Runtime.Build(() =>
        {
            other = Cam("World", Color.black, 0f);
            effect = Cam("Blur", new Color(0.5f, 0.25f, 1f), 1f).gameObject.AddComponent<blur>();
            effect.otherCameras = new[] { other };
        });
        Runtime.Frame();
        Assert.Equal(new Rect(0f, 0f, 8f, 4f), other.pixelRect);
        var tex = (Texture2D)Serializer.Get(effect, "tex");
        // The corner averages 9 of 25 samples, so (0.5,0.25,1)·9/25 ≈ (0.18,0.09,0.36).
        Assert.Equal(18, tex.height);
        // The corner averages the 9 samples inside the texture with 16 black ones outside it.
        Near(new Color(0.18f, 0.09f, 0.36f), tex.GetPixel(0, 0));
    }

    [Fact]
    public void MotionBlurBlendsFramesAndCamFuncShowsItsFrameOnTheTarget()
    {
        Screen.SetResolution(32, 18, false);
        Camera cam = null;
        motionBlur effect = null;
        Material screenMaterial = Mat();
        GameObject target = null;
        Runtime.Build(() =>
        {
            cam = Cam("Motion", Color.red, 0f);
            effect = cam.gameObject.AddComponent<motionBlur>();
            target = Rendered("Screen", screenMaterial);
            Cam("Copy", Color.green, 1f).gameObject.AddComponent<camFunc>().Set("objToApplyTexture", target);
        });
        Runtime.Frame();
        var first = (Texture2D)Serializer.Get(effect, "tex");
        Near(Color.red, first.GetPixel(5, 5));
        cam.backgroundColor = Color.blue;
        Runtime.Frame();
        // Red and blue blend half and half.
        Near(new Color(0.5f, 0f, 0.5f), ((Texture2D)Serializer.Get(effect, "tex")).GetPixel(5, 5));
        // Unity's == treats a destroyed object as null, while Assert.Null checks the reference
        // only.
        Assert.True(first == null);
        Runtime.Frame();
        // Half of (0.5,0,0.5) plus half of blue gives (0.25,0,0.75).
        Near(new Color(0.25f, 0f, 0.75f), ((Texture2D)Serializer.Get(effect, "tex")).GetPixel(31, 17));

        var copy = (Texture2D)target.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal(32, copy.width);
        Near(Color.green, copy.GetPixel(0, 0));
        // The shared material keeps no texture, so the copied frame sits on the renderer's own
        // material.
        Assert.Null(screenMaterial.mainTexture);
    }

    [Fact]
    public void ClickHelpersCallTheNamedMethods()
    {
        my3DText label = null;
        Runtime.Build(() =>
        {
            Box("Button", Vector3.zero, Vector3.one).AddComponent<buttonInterface>().Set("myTypeName", "buttonInterface").Set("myMethodName", "Test");
            label = Assets.Text(new GameObject("Label"), "text", Color.white);
            // set_Text is the Text property's setter, called by name.
            Box("Tester", Vector3.zero, Vector3.one).AddComponent<test>().Set("textTest", label).Set("myMethodName", "set_Text");
        });
        Run("frames 1", "click Button", "click Tester", "frames 1");
        Assert.Equal(new[] { "buttonInterface Test", "It's working!" }, Runtime.Logs);
        Assert.Equal("does it works", label.Text);
        // "does it works" has 13 characters, spaces included, and there is one child for each.
        Assert.Equal(13, label.transform.childCount);
    }
}
