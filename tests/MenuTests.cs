/*
 * Tests the splash screen and the `guiTemp` menus by loading a level, driving it with `Run`
 * command strings such as "key", "pad", "click" and "frames", and then reading scene objects found
 * by their hierarchy path. Small helpers read the focused control, a control's `my3DText`, whether
 * an object is active, and the texts of the six Options selectors joined into one line. Pad
 * commands are usually followed by at least one frame before any check, because pad presses act on
 * the frame after they happen. A test that needs a fresh start calls `Program.Setup` before
 * loading a level again, which also clears `Runtime.quitRequested`.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>The splash screen, the 3D-text menus of `guiTemp`, their controls and the gamepads.</summary>
public class MenuTests : GameTest
{
    /// <summary>Loads a level and runs its first frame.</summary>
    void Open(string level)
    {
        // Loading alone does not advance the level, so the single frame run here is what the focus
        // and menu checks right after `Open` observe.
        Load(level);
        Run("frames 1");
    }

    /// <summary>
    /// Takes the first control in the static `GUIControl.controls` list whose `isFocused` is set;
    /// the null-conditional gives null rather than throwing when no control has the focus.
    /// </summary>
    static string Focused() { return GUIControl.controls.Find(c => c.isFocused)?.name; }
    static my3DText Text(string path) { return Find(path).GetComponent<my3DText>(); }
    static bool Shown(string path) { return Find(path).activeInHierarchy; }
    /// <summary>
    /// The focus marker is checked through the "GUI Ball" child's Renderer.enabled flag, not
    /// through the child's active state.
    /// </summary>
    static bool BallShown(string button) { return Find(button + "/GUI Ball").GetComponent<Renderer>().enabled; }

    /// <summary>
    /// The order matches the menu's rows from top to bottom: two Down presses from Quality reach
    /// VSync, and four reach Resolution, as the Options tests rely on.
    /// </summary>
    static readonly string[] OptionNames = { "Quality", "AntiAliasing", "VSync", "Grid", "Resolution", "Fullscreen" };
    /// <summary>
    /// Gives the six selector texts separated by single spaces, for example "high aa4x everyframe
    /// high 1280x720 off" for the defaults.
    /// </summary>
    static string Options() { return string.Join(" ", OptionNames.Select(n => Text("Options/" + n + "/Text").Text)); }

    [Fact]
    public void SplashFadesEachImageInTurnThenLoadsTheMenus()
    {
        Open("splash");
        GUITexture overlay = Find("Splash").GetComponent<GUITexture>();
        var alpha = new List<float>();
        var shown = new List<string>();
        // The loop stops as soon as the next level is loaded; the 400-frame cap ends the test if
        // the splash never finishes.
        while (Application.loadedLevelName == "splash" && alpha.Count < 400)
        {
            alpha.Add(overlay.color.a);
            // Both logos being active at once is rejected on the next line, so `image` names at
            // most one of them.
            string image = Shown("Studio Logo") ? "Studio Logo" : Shown("Game Logo") ? "Game Logo" : null;
            Assert.False(Shown("Studio Logo") && Shown("Game Logo"));
            // Only changes are recorded, so `shown` lists each image once, in the order the images
            // appeared.
            if (image != null && (shown.Count == 0 || shown[shown.Count - 1] != image)) shown.Add(image);
            Run("frames 1");
        }
        Assert.Equal(new[] { "Studio Logo", "Game Logo" }, shown);
        // Each image: fades in over 1 s, stays 1 s, fades out over 1 s.
        Assert.Equal(1f, alpha[0]);
        // The indices count frames of 1/60 s, and the overlay's alpha is 1 while an image is
        // hidden: frame 30 is half way through the first fade-in, frame 90 is in the 1 s hold,
        // frame 150 is half way through the fade-out, and frame 210 is half way through the second
        // image's fade-in.
        Assert.InRange(alpha[30], 0.45f, 0.55f);
        Assert.InRange(alpha[90], 0f, 0.01f);
        Assert.InRange(alpha[150], 0.45f, 0.55f);
        Assert.InRange(alpha[210], 0.45f, 0.55f);
        // Two images of 3 s each take about 360 frames, and the range leaves a few frames for the
        // level change.
        Assert.InRange(alpha.Count, 355, 370);
        Assert.Equal("guiTemp", Application.loadedLevelName);
        Assert.True(Shown("Main Menu"));
    }

    [Fact]
    public void SplashSkipsOnReturnEscapeOrPadStartOnly()
    {
        // Each entry is one way of skipping the splash; the pad Start entry holds the button for
        // one frame before releasing it.
        var skips = new[] { new[] { "key Return" }, new[] { "key Escape" }, new[] { "pad 0 start down", "frames 1", "pad 0 start up" } };
        foreach (string[] skip in skips)
        {
            Open("splash");
            // Space and pad A, even held for three frames, must leave the splash running; the pad
            // is connected first so that its buttons are read at all.
            Run("pad 0 connect", "key Space", "pad 0 a down", "frames 3", "pad 0 a up");
            Assert.Equal("splash", Application.loadedLevelName);
            Run(skip);
            // The extra frame lets the level change take effect before the level name is checked.
            Run("frames 1");
            Assert.Equal("guiTemp", Application.loadedLevelName);
        }
    }

    [Fact]
    public void MainMenuFocusMovesWithArrowsDPadAndStickWrappingPastDisabledControls()
    {
        Open("guiTemp");
        Run("pad 0 connect", "frames 1");
        // Local is the first control and holds the focus on entry.
        Assert.Equal("Local", Focused());
        Assert.True(BallShown("Main Menu/Local"));
        // Up from the first control wraps around to the last one, Quit, and the focus ball follows
        // the focus.
        Run("key UpArrow", "frames 1");
        Assert.Equal("Quit", Focused());
        Assert.False(BallShown("Main Menu/Local"));
        Assert.True(BallShown("Main Menu/Quit"));
        Run("key DownArrow", "frames 1");
        Assert.Equal("Local", Focused());

        // With Online disabled, Down from Local has to pass over it: the focus lands on Options,
        // which comes after Online.
        Find("Main Menu/Online").GetComponent<GUIControl>().Disable();
        Run("pad 0 down down", "frames 1", "pad 0 down up", "frames 2");
        Assert.Equal("Options", Focused());
        // A stick pushed fully up (y = 1) moves the focus up like the d-pad, from Options back to
        // Local past the disabled Online.
        Run("pad 0 stick left 0 1", "frames 1", "pad 0 stick left 0 0", "frames 2");
        Assert.Equal("Local", Focused());
    }

    [Fact]
    public void MainMenuOpensItsMenusByReturnPadAOrClick()
    {
        // Each key is the menu expected to open and each value is the input that opens it; for
        // Options, two Down presses take the focus from Local past Online.
        var cases = new Dictionary<string, string[]>
        {
            { "Local Play", new[] { "key Return" } },
            { "Online Play", new[] { "click \"Main Menu/Online\"" } },
            { "Options", new[] { "key DownArrow", "frames 1", "key DownArrow", "frames 1", "pad 0 a down", "frames 1", "pad 0 a up" } },
            { "Inputs", new[] { "click \"Main Menu/Inputs\"" } },
        };
        foreach (var c in cases)
        {
            Open("guiTemp");
            // The pad is connected for every case, even though only the Options case uses it.
            Run("pad 0 connect");
            Run(c.Value);
            Run("frames 1");
            Assert.False(Shown("Main Menu"));
            Assert.True(Shown(c.Key));
        }
    }

    [Fact]
    public void MainMenuEscapeOrPadBQuits()
    {
        Open("guiTemp");
        Run("key Escape", "frames 1");
        // Escape on the main menu only raises `Runtime.quitRequested`, which the test can read
        // after the frame.
        Assert.True(Runtime.quitRequested);

        Program.Setup();
        Open("guiTemp");
        // A pad press acts on the frame after it, once GamePadManager has given its push edge.
        Run("pad 0 connect", "pad 0 b down", "frames 1");
        Assert.False(Runtime.quitRequested);
        Run("frames 1");
        Assert.True(Runtime.quitRequested);
    }

    [Fact]
    public void HelpScreenReturnsByItsBackControlEscapeOrPadB()
    {
        Open("guiTemp");
        Run("pad 0 connect");
        // Return works as a way back because the Back control has the focus as soon as the help
        // screen opens.
        foreach (string[] back in new[] { new[] { "key Return" }, new[] { "key Escape" }, new[] { "pad 0 b down", "frames 1", "pad 0 b up" } })
        {
            // Each pass reopens the help screen from the main menu, because the previous pass
            // ended on the main menu.
            Run("click \"Main Menu/Inputs\"", "frames 1");
            Assert.True(Shown("Inputs"));
            Assert.Equal("Back", Focused());
            Run(back);
            Run("frames 1");
            Assert.False(Shown("Inputs"));
            Assert.True(Shown("Main Menu"));
        }
    }

    [Fact]
    public void OptionsBackSavesAndAppliesTheSettingsAndTheNextStartShowsThem()
    {
        Open("guiTemp");
        Run("click \"Main Menu/Options\"", "frames 2");
        // Default values, in `OptionNames` order.
        Assert.Equal("high aa4x everyframe high 1280x720 off", Options());
        // Raising the Quality preset from high to ultra also changes the antialiasing and grid
        // values that belong to the preset.
        Run("key RightArrow", "frames 1");
        Assert.Equal("ultra aa8x everyframe ultra 1280x720 off", Options());
        // Changing VSync by hand (two rows down from Quality) turns the preset into custom and
        // leaves the other values as they are.
        Run("key DownArrow", "frames 1", "key DownArrow", "frames 1", "key LeftArrow", "frames 1");
        Assert.Equal("custom aa8x none ultra 1280x720 off", Options());
        // Resolution is two rows below VSync and Fullscreen is the last row; Right steps each one
        // to its next value.
        Run("key DownArrow", "frames 1", "key DownArrow", "frames 1", "key RightArrow", "frames 1",
            "key DownArrow", "frames 1", "key RightArrow", "frames 1");
        Assert.Equal("custom aa8x none ultra 1280x800 on", Options());

        // Leaving the Options menu with Escape writes graphics.cfg and applies the values to
        // QualitySettings and Screen at once.
        Run("key Escape", "frames 1");
        Assert.True(Shown("Main Menu"));
        Assert.False(Shown("Options"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "graphics.cfg")));
        // The VSync value "none" shows up as a vSyncCount of 0.
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(8, QualitySettings.antiAliasing);
        Assert.Equal(new[] { 1280, 800 }, new[] { Screen.width, Screen.height });
        Assert.True(Screen.fullScreen);
        Run("click \"Main Menu/Options\"", "frames 2");
        Assert.Equal("custom aa8x none ultra 1280x800 on", Options());

        // After a restart the quality, antialiasing, VSync and grid values are read back as saved,
        // while resolution and fullscreen show 1280x720 and off again.
        Program.Setup();
        Open("guiTemp");
        Run("click \"Main Menu/Options\"", "frames 2");
        Assert.Equal("custom aa8x none ultra 1280x720 off", Options());
    }

    [Fact]
    public void OptionSelectorsWrapBothWaysAndCustomRestoresTheSavedValues()
    {
        Open("guiTemp");
        Run("pad 0 connect", "click \"Main Menu/Options\"", "frames 2");
        // Clicking the left arrow lowers Quality from high to medium, and the preset values
        // follow.
        Run("click \"Options/Quality/LeftArrow\"", "frames 1");
        Assert.StartsWith("medium aa2x everyframe medium", Options());
        // A pad d-pad press left works like the arrow keys: medium becomes low.
        Run("pad 0 left down", "frames 1", "pad 0 left up", "frames 2");
        Assert.StartsWith("low none none low", Options());
        // On the antialiasing row, Left from its lowest value "none" wraps around to aa8x, and the
        // manual change makes the preset custom.
        Run("key DownArrow", "frames 1", "key LeftArrow", "frames 1");
        Assert.StartsWith("custom aa8x none low", Options());
        // Right from custom on the Quality row wraps around to low, so custom sits after ultra in
        // the cycle.
        Run("key UpArrow", "frames 1", "key RightArrow", "frames 1");
        Assert.StartsWith("low none none low", Options());
        // Left from low wraps back to custom, which restores the saved settings (aa4x, everyframe,
        // high), not the aa8x chosen by hand a moment earlier.
        Run("key LeftArrow", "frames 1");
        Assert.StartsWith("custom aa4x everyframe high", Options());
    }

    [Fact]
    public void ButtonsAndSelectorsShowFocusAndStateWithTextQuadsPlacedByAlignment()
    {
        Open("guiTemp");
        my3DText local = Text("Main Menu/Local/Text");
        // One quad child is made per letter: "local" has five, placed 2 units apart starting at 0.
        Transform[] quads = local.transform.Cast<Transform>().ToArray();
        Assert.Equal(5, quads.Length);
        Assert.Equal(new[] { 0f, 2f, 4f, 6f, 8f }, quads.Select(q => q.localPosition.x));
        // Each letter quad gets a material coloured with the button's colour and textured with the
        // matching letter.
        Material m = quads[1].GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(Find("Main Menu/Local").GetComponent<GUIButton>().color, m.color);
        Assert.Equal("Letter o", m.mainTexture.name);
        // Replacing `_fontMaterial` through `Set` on a newly made text takes effect by the next
        // frame, when its quads use the other font.
        my3DText other = Assets.Text(new GameObject("Other"), "local", local.TextColor).Set("_fontMaterial", Assets.Material("Other font"));
        Run("frames 1");
        Assert.Equal("Other font", other.transform.GetChild(1).GetComponent<Renderer>().sharedMaterial.name);

        GUIButton online = Find("Main Menu/Online").GetComponent<GUIButton>();
        online.Disable();
        Run("frames 1");
        // A disabled control draws its text and every letter quad in white.
        Assert.Equal(Color.white, Text("Main Menu/Online/Text").TextColor);
        Assert.All(Text("Main Menu/Online/Text").transform.Cast<Transform>(), q => Assert.Equal(Color.white, q.GetComponent<Renderer>().sharedMaterial.color));
        // A click on a disabled control does nothing: the main menu stays open.
        Run("click \"Main Menu/Online\"", "frames 1");
        Assert.True(Shown("Main Menu"));
        online.Enable();
        // Enable restores the button's colour right away, without running a frame.
        Assert.Equal(online.color, Text("Main Menu/Online/Text").TextColor);

        Run("click \"Main Menu/Options\"", "frames 2");
        // Only the focused selector shows its arrows.
        Assert.True(Shown("Options/Quality/LeftArrow") && Shown("Options/Quality/RightArrow"));
        Assert.False(Shown("Options/Grid/LeftArrow") || Shown("Options/Grid/RightArrow"));
        Transform[] grid = Text("Options/Grid/Text").transform.Cast<Transform>().ToArray();
        // The grid value "high" has four letters 0.8 apart and centred on 0, giving -1.2, -0.4,
        // 0.4 and 1.2; rounding to one decimal absorbs float error.
        Assert.Equal(new[] { -1.2f, -0.4f, 0.4f, 1.2f }, grid.Select(q => Mathf.Round(q.localPosition.x * 10f) / 10f));
        // Three Down presses take the focus from Quality to Grid, and the arrows move with it.
        Run("key DownArrow", "frames 1", "key DownArrow", "frames 1", "key DownArrow", "frames 1");
        Assert.True(Shown("Options/Grid/LeftArrow"));
        Assert.False(Shown("Options/Quality/LeftArrow"));
    }

    [Fact]
    public void TextFieldsEditAtTheCursorUpToTheirLengthAndHidePasswords()
    {
        Open("guiTemp");
        // The Create Room form opens with Launch focused.
        Run("pad 0 connect", "click \"Main Menu/Online\"", "frames 1", "click \"Online Play/Create Room\"", "frames 2");
        GUITextField name = Find("Create Room/Name").GetComponent<GUITextField>();
        Assert.Equal("Launch", Focused());
        // Up twice reaches Name, and Return starts editing, which shows the cursor.
        Run("key UpArrow", "frames 1", "key UpArrow", "frames 1", "key Return", "frames 1");
        Assert.True(Shown("Create Room/Name/Cursor"));
        // Traced from "test", with the cursor at the end: A and 1 give "testa1", two Lefts put the
        // cursor after "test", Backspace removes the last "t" to give "tesa1", Delete removes "a"
        // to give "tes1", and B gives "tesb1".
        Run("key A", "frames 1", "key Alpha1", "frames 1", "key LeftArrow", "frames 1", "key LeftArrow", "frames 1",
            "key Backspace", "frames 1", "key Delete", "frames 1", "key B", "frames 1");
        Assert.Equal("tesb1", name.text);
        Assert.Equal("tesb1", Text("Create Room/Name/Text").Text);
        Assert.Equal(1f, Find("Create Room/Name/Cursor").transform.position.x, 3);
        // All five keys land in one frame, but the field stops at nine characters, so C, D, E and
        // F are added before the 1 and G is dropped.
        Run("key C", "key D", "key E", "key F", "key G", "frames 1");
        Assert.Equal("tesbcdef1", name.text);
        // The field being edited keeps the focus; Escape ends editing, not the menu.
        Run("key UpArrow", "frames 1", "key Escape", "frames 1");
        Assert.Equal("Name", Focused());
        Assert.False(Shown("Create Room/Name/Cursor"));
        Assert.True(Shown("Create Room"));
        // Once editing has ended, typing no longer changes the text.
        Run("key X", "frames 1");
        Assert.Equal("tesbcdef1", name.text);

        // Down to Password, then pad A starts editing it, Z is added at the end of "test", and
        // Return ends the edit.
        Run("key DownArrow", "frames 1", "pad 0 a down", "frames 1", "pad 0 a up", "frames 1", "key Z", "frames 1", "key Return", "frames 1");
        Assert.Equal("testz", Find("Create Room/Password").GetComponent<GUITextField>().text);
        // The password is shown as one "0" per character: five for "testz".
        Assert.Equal("00000", Text("Create Room/Password/Text").Text);
        // A click starts editing where it lands: the screen's centre is 3 letters into the field.
        Run("click \"Create Room/Name\"", "frames 1", "key Delete", "frames 1", "key K", "frames 1");
        // The click puts the cursor after "tes", so Delete removes "b" and K takes its place.
        Assert.Equal("teskcdef1", name.text);
        // Edited from a click, it keeps the focus when the mouse reaches another control.
        Run("click \"Create Room/Launch\"", "frames 1");
        // Because the field keeps the focus, the click on Launch does not start a server.
        Assert.True(Focused() == "Name" && Shown("Create Room/Name/Cursor") && !Network.isServer);
    }

    [Fact]
    public void GamePadEventsFireOnceAndEveryInputGetsItsPushAndReleaseEdge()
    {
        Open("guiTemp");
        var events = new List<string>();
        // Each handler should run once for each change of connection, not on every frame while the
        // pad stays connected.
        GamePadManager.self.onGamePadConnected += i => events.Add("connect " + i);
        GamePadManager.self.onGamePadDisconnected += i => events.Add("disconnect " + i);
        Run("pad 2 connect", "frames 3", "pad 2 disconnect", "frames 3", "pad 2 connect", "frames 3");
        Assert.Equal(new[] { "connect 2", "disconnect 2", "connect 2" }, events);

        string[] buttons = { "a", "b", "x", "y", "start", "back", "leftshoulder", "rightshoulder", "leftstick", "rightstick", "up", "down", "left", "right" };
        // Sticks and triggers are read as ButtonStates on each of their axes, next to the 14
        // buttons, so one assertion covers 20 inputs.
        System.Func<GamePadState, ButtonState[]> all = s => new[]
        {
            s.buttons.a, s.buttons.b, s.buttons.x, s.buttons.y, s.buttons.start, s.buttons.back, s.buttons.leftShoulder,
            s.buttons.rightShoulder, s.buttons.leftStick, s.buttons.rightStick, s.dPad.up, s.dPad.down, s.dPad.left, s.dPad.right,
            s.thumbSticks.left.x.state, s.thumbSticks.left.y.state, s.thumbSticks.right.x.state, s.thumbSticks.right.y.state,
            s.triggers.left.state, s.triggers.right.state,
        };
        foreach (string b in buttons) Run("pad 2 " + b + " down");
        // Part deflections such as -0.8 on an axis or 0.7 on a trigger are enough to count as
        // pressed.
        Run("pad 2 stick left 1 -1", "pad 2 stick right -0.8 0.9", "pad 2 trigger left 1", "pad 2 trigger right 0.7");
        var seen = new List<ButtonState>();
        for (int frame = 0; frame < 4; frame++)
        {
            // Every input is released before the third frame.
            if (frame == 2)
            {
                foreach (string b in buttons) Run("pad 2 " + b + " up");
                Run("pad 2 stick left 0 0", "pad 2 stick right 0 0", "pad 2 trigger left 0", "pad 2 trigger right 0");
            }
            Run("frames 1");
            ButtonState[] states = all(GamePadManager.self.GetState(2));
            // On every frame, all 20 inputs must be in the same state as the first one.
            Assert.All(states, s => Assert.Equal(states[0], s));
            seen.Add(states[0]);
        }
        // The four frames must give Pushed, then Pressed, then the enum value 3 on the first frame
        // after the release, then Released.
        Assert.Equal(new[] { ButtonState.Pushed, ButtonState.Pressed, (ButtonState)3, ButtonState.Released }, seen);
    }

    [Fact]
    public void APadPressHeldSeveralFramesActsOnceInTheMenusAndThePause()
    {
        Open("guiTemp");
        // Pad B held for six frames closes the help screen once; it does not also go on to quit
        // from the main menu.
        Run("pad 0 connect", "click \"Main Menu/Inputs\"", "frames 1", "pad 0 b down", "frames 6", "pad 0 b up", "frames 2");
        Assert.True(Shown("Main Menu") && !Shown("Inputs") && !Runtime.quitRequested);
        string before = Focused();
        Run("key DownArrow", "frames 1");
        string oneStep = Focused();
        // Down held for six frames must move the focus one step, the same as a single key press.
        Run("key UpArrow", "frames 1", "pad 0 down down", "frames 6", "pad 0 down up", "frames 2");
        Assert.NotEqual(before, oneStep);
        Assert.Equal(oneStep, Focused());

        // The same held press in a match: Start toggles the pause once, a frame after the press,
        // and holding it does not toggle it back.
        Open("game2");
        var paused = new List<bool>();
        Run("pad 0 start down");
        for (int frame = 0; frame < 6; frame++)
        {
            Run("frames 1");
            paused.Add(MatchManager.self.gamePaused);
        }
        Assert.Equal(new[] { false, true, true, true, true, true }, paused);
    }
}
