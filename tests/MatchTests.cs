/*
 * Checks the local lobby and the offline match in guiTemp and game2 by sending start-program
 * commands for keys, mouse and pads. The lobby tests pick ships and teams per device and launch.
 * The match tests check ship movement, aiming, throwing, scoring, AI, camera, trackers, bonus
 * displays, spawn choice, the clock and pausing. The constructor fixes UnityEngine.Random's seed,
 * so every test sees the same random draws.
 */
using System.Linq;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>The local lobby and match, driven as the start program does.</summary>
public class MatchTests : GameTest
{
    /// <summary>
    /// Path prefixes used with Find for the second pad's lobby panel and the HUD.
    /// </summary>
    const string Pad2 = "Local Play/Pad2/", Hud = "Main Camera/HUD/";
    public MatchTests() { UnityEngine.Random.seed = 4; }

    void Open(string level) { Load(level); Run("frames 1"); }
    /// <summary>
    /// Return on the main menu opens the local lobby.
    /// </summary>
    void Lobby() { Open("guiTemp"); Run("key Return", "frames 2"); }
    /// <summary>
    /// Each press is one frame down, then up, then two frames to settle.
    /// </summary>
    void Press(int pad, string b) { Run($"pad {pad} {b} down", "frames 1", $"pad {pad} {b} up", "frames 2"); }
    /// <summary>
    /// Pushes the left stick right for one frame and then centres it, which counts as one step.
    /// </summary>
    void Stick(int pad) { Run($"pad {pad} stick left 1 0", "frames 1", $"pad {pad} stick left 0 0", "frames 2"); }
    /// <summary>
    /// A pad joins by connecting, pressing A to confirm its ship, then left or right to pick a
    /// team.
    /// </summary>
    void PadJoins(int pad, string side) { Run($"pad {pad} connect", "frames 2"); Press(pad, "a"); Press(pad, side); }
    void Mouse(string arrow) { Run($"click \"Local Play/Mouse/{arrow}\"", "frames 1"); }
    // Quiet: the computer ships are switched off before their first frame.
    void Launch(bool quiet) { Run("key Return", "frames 2"); if (quiet) Quiet(); }

    /// <summary>
    /// Turns off every ShipAI in the scene.
    /// </summary>
    static void Quiet() { foreach (ShipAI ai in Of<ShipAI>()) ai.enabled = false; }
    /// <summary>
    /// Returns the first real player with this control type. The tests use 0 for the first pad and
    /// 4 for the keyboard and mouse.
    /// </summary>
    static ShipController Human(int c) { return M.ships.realPlayers.First(p => p.controlType == (PlayerControl)c); }
    static string Tx(string path) { return Find(path).GetComponent<my3DText>().Text; }
    static bool On(string path) { return Find(path).activeSelf; }
    static BallBehaviour Ball() { return Find("Ball").GetComponent<BallBehaviour>(); }
    static MatchManager M { get { return MatchManager.self; } }
    /// <summary>
    /// Paused only when the match flag is set and time is stopped.
    /// </summary>
    static bool Paused() { return M.gamePaused && Time.timeScale == 0f; }
    static T[] Of<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
    /// <summary>
    /// Finds game objects by exact name, so clones whose names repeat are all returned.
    /// </summary>
    static GameObject[] All(string name) { return Runtime.LiveObjects().Where(g => g.name == name).ToArray(); }
    static bool Near(float a, float b) { return Mathf.Abs(a - b) < 0.01f; }
    static Material Mat(string path) { return Find(path).GetComponent<Renderer>().sharedMaterial; }

    [Fact]
    public void LobbyPicksShipsAndTeamsThenLaunches()
    {
        Lobby();
        // The eighth ship display shows the QuestionMark texture.
        Assert.Equal("QuestionMark", Mat("Local Play/ShipDisplay(Clone)#8").mainTexture.name);
        Assert.False(On("Local Play/Pad2"));
        Run("pad 1 connect", "frames 2");
        Press(1, "left"); Press(1, "left"); // bolt, arrow, then wraps to falcon
        Assert.Equal("falcon", Tx(Pad2 + "ShipName"));
        // Falcon's speed bar is drawn with _Power 0.8.
        Assert.True(Near(0.8f, Mat(Pad2 + "Speed/Value").GetFloat("_Power")));
        Press(1, "a"); Assert.Equal("select team", Tx(Pad2 + "Select"));
        Press(1, "right"); Assert.True(On(Pad2 + "OK"));
        Press(1, "b"); Assert.Equal("select ship", Tx(Pad2 + "Select"));
        // B on ship select leaves the lobby and goes back to the main menu.
        Press(1, "b"); Assert.True(On("Main Menu") && !On("Local Play"));

        // Reopening the lobby resets the pad's choice to bolt. Disconnecting the pad hides its
        // panel.
        Run("key Return", "frames 2"); Assert.Equal("bolt", Tx(Pad2 + "ShipName"));
        Run("key Escape", "frames 2"); Assert.True(On("Main Menu"));
        Run("key Return", "frames 2", "pad 1 disconnect", "frames 2"); Assert.False(On("Local Play/Pad2"));
        PadJoins(1, "right");
        Run("click \"Local Play/ShipDisplay(Clone)#3\"", "frames 1"); Mouse("TeamLeft");
        Assert.Equal("comet", Tx("Local Play/Mouse/ShipName"));
        Press(1, "start");
        PlayerInfo[] p = M.infos.players;
        // Slot 1 is pad 2 on team 1 with ship 1. Slot 4 is the keyboard on team 0 with ship 2,
        // comet.
        Assert.Equal("Pad2 1 1 Keyboard 0 2", $"{p[1].control} {p[1].teamId} {p[1].ship} {p[4].control} {p[4].teamId} {p[4].ship}");
    }

    [Fact]
    public void KeyboardShipSpawnsMovesAimsAndShoots()
    {
        Lobby(); Mouse("TeamRight"); Launch(true);
        ShipController me = Assert.Single(M.ships.realPlayers);
        // The keyboard player starts at (6, 0) in green, facing nine AI ships, and the camera
        // follows it.
        Assert.True(me.transform.position == new Vector3(6f, 0f, 0f) && me.functions.color == Color.green);
        Assert.True(Of<ShipAI>().Length == 9 && M.ships.GetShipFunctions(0).All(s => s.color == Color.red));
        Assert.Same(me.transform, Camera.main.GetComponent<CameraFollow>().target);

        Rigidbody body = me.GetComponent<Rigidbody>();
        float top = me.functions.maxSpeed;
        Run("hold UpArrow", "frames 30");
        float early = body.velocity.y;
        Run("frames 30");
        // Thrust builds up over time: after 30 frames the speed is still below 60% of maxSpeed,
        // and after 60 it has reached it.
        Assert.True(early > 0.1f && early < 0.6f * top && Near(body.velocity.y, top));
        Run("release UpArrow", "frames 20");
        float coast = body.velocity.y;
        Run("frames 60");
        // After release the ship coasts, slowing to a stop within 80 frames.
        Assert.True(coast > 0.1f && coast < 1f && body.velocity == Vector3.zero);

        Run("mouse 30 40", "frames 1");
        // Mouse (30, 40) maps the cursor to (3, 4) in the world.
        Assert.True(global::Cursor.self.position == new Vector3(3f, 4f, 0f) && Near(me.transform.eulerAngles.z, 323.13f));
        Run("mousebutton 0 down", "frames 60", "mousebutton 0 up", "frames 1");
        // Holding fire for 60 frames plays the ship's shot sound ten times.
        Assert.Equal(10, AudioSource.played.Count(s => s.StartsWith("play ShipEagleSound")));
    }

    [Fact]
    public void PadShipMovesThrowsShootsAndVibrates()
    {
        Lobby(); PadJoins(0, "right"); Launch(true);
        ShipController pad = Human(0); ShipFunctions ship = pad.functions;
        Run("pad 0 stick left 0 0.5", "frames 3");
        // Half a stick push gives half of maxSpeed within three frames.
        Assert.True(Near(0.5f * ship.maxSpeed, pad.GetComponent<Rigidbody>().velocity.y));
        Run("pad 0 stick left -1 0", "frames 80", "pad 0 stick left 0 0", "frames 1");
        Assert.True(ship.haveBall);
        Run("pad 0 stick right 0 1", "frames 3", "pad 0 stick right 0 0", "pad 0 trigger right 1", "frames 32");
        // The right stick aims up. Holding the trigger for 32 frames charges the throw to 0.5, and
        // the pad's left motor vibrates at the charge.
        Assert.True(Near(ship.charge, 0.5f) && GamePad.GetVibration(0).left == ship.charge);
        Run("pad 0 trigger right 0", "frames 2");
        Vector3 v = Ball().GetComponent<Rigidbody>().velocity;
        // Releasing the trigger throws the ball straight up, faster than 9.
        Assert.True(!ship.haveBall && v.y > 9f && Near(v.x, 0f));

        Run("pad 0 stick right -1 0", "frames 3");
        // Aiming left turns the ship to 90 degrees, and the vibration returns to 0.2.
        Assert.True(GamePad.GetVibration(0).left == 0.2f && Near(pad.transform.eulerAngles.z, 90f));
    }

    [Fact]
    public void ThrownBallScoresAndGlidesBack()
    {
        Lobby(); Mouse("TeamRight"); Launch(true);
        ShipController me = Human(4);
        BallBehaviour ball = Ball(); Rigidbody body = ball.GetComponent<Rigidbody>();
        Run("hold LeftArrow", "frames 260", "release LeftArrow", "frames 1");
        Assert.True(ball.isTaken && ball.takenBy == me.functions && ball.transform.position == me.transform.position);

        Run("mouse -100 0", "mousebutton 0 down", "frames 70");
        // After 70 frames of holding, the ChargeBar is shown and full.
        Assert.True(On("Ship(Clone)#5/ChargeBar") && Mat("Ship(Clone)#5/ChargeBar").GetFloat("_Power") == 1f);
        Run("mousebutton 0 up", "frames 1");
        Assert.True(!ball.isTaken && Near(body.velocity.x, -20f));
        // Released, the ball leaves at -20 along x and slows to between 11 and 13 within 30
        // frames.
        Run("frames 30"); Assert.InRange(-body.velocity.x, 11f, 13f); // slows down by itself
        Run("frames 40");
        // The ball reaches a goal within 40 more frames: team 2's score becomes 01 and the ball
        // starts its reset.
        Assert.True(ball.inReset && Tx(Hud + "ScoreTeam1") == "00" && Tx(Hud + "ScoreTeam2") == "01");
        Run("frames 30");
        // Within 30 more frames the reset ends with the ball back near its start position.
        Assert.True(!ball.inReset && Vector3.Distance(ball.startPosition, ball.transform.position) < 0.5f);
        ball.transform.position = new Vector3(0f, 20f, 0f); // out of the walls' bounds
        Run("frames 1"); Assert.Equal(ball.startPosition, ball.transform.position);
    }

    [Fact]
    public void ComputerShipsPlayTheBall()
    {
        Open("game2");
        // game2 opened on its own has ten AI ships and no human players.
        Assert.True(Of<ShipAI>().Length == 10 && M.ships.realPlayers.Count == 0);
        BallBehaviour ball = Ball();
        Run("frames 5");
        // A ball dropped in a goal starts the reset, and every AI then aims at the ball's start
        // position.
        ball.transform.position = Find("Arena/GoalTeam1").transform.position;
        Run("frames 2");
        Assert.True(ball.inReset && Of<SimpleAI2D>().All(a => a.StaticObjective == ball.startPosition));

        var teams = new System.Collections.Generic.HashSet<int>();
        // Runs up to 600 frames until an AI takes the ball, recording the teams of all missiles
        // seen. Both teams must have fired.
        for (int i = 0; i < 600 && !ball.isTaken; i++)
        {
            Run("frames 1");
            teams.UnionWith(Of<MissileMotion>().Select(m => m.idTeam));
        }
        Assert.True(ball.isTaken && teams.Count == 2);
        Run("frames 1");
        ShipFunctions carrier = ball.takenBy;
        // The carrier heads for the other team's goal, goals[(idTeam + 1) % 2].
        Assert.Same(M.goals[(carrier.idTeam + 1) % 2].transform, carrier.GetComponent<SimpleAI2D>().Objective);

        // No bonus used yet: a ship of the other team goes for one offered near it.
        BonusSpawner spawner = Find("BonusSpawners/BonusSpawner1").GetComponent<BonusSpawner>().Set("_timer", 15f);
        // A ship from the other team, placed 3 units from the spawner just after it offers a
        // bonus, picks the spawner as its objective.
        ShipFunctions hunter = M.ships.GetShipFunctions((carrier.idTeam + 1) % 2)[0];
        Run("frames 1");
        hunter.transform.position = spawner.transform.position + Vector3.right * 3f;
        Run("frames 1");
        Assert.Same(spawner.transform, hunter.GetComponent<SimpleAI2D>().Objective);
    }

    [Fact]
    public void CameraAndGridFollowTheShip()
    {
        Open("guiTemp");
        // The menu route lowers the Quality option once before opening the local lobby.
        Run("click \"Main Menu/Options\"", "frames 3", "click \"Options/Quality/LeftArrow\"", "frames 2", "key Escape", "frames 2",
            "click \"Main Menu/Local\"", "frames 2");
        Mouse("TeamRight"); Launch(true);
        VectorGrid grid = Object.FindObjectOfType<VectorGrid>();
        // The grid uses these sizes under that quality setting.
        Assert.True(grid.m_GridWidth == 48 && grid.m_GridHeight == 27 && grid.m_ThickLineWidth == 1.5f && grid.m_GridScale > 1.33f);
        Transform cam = Camera.main.transform, me = Human(4).transform;
        Assert.Equal(new Vector3(2f, 0f, -20f), cam.position); // ship at x 6, dead zone 4

        Run("hold UpArrow", "frames 30", "release UpArrow", "frames 30");
        // A short move up does not shift the camera on y.
        Assert.True(me.position.y > 0.5f && me.position.y < 2.4f && cam.position.y == 0f);
        Run("hold RightArrow", "frames 80");
        // Once the ship runs right, the camera moves after it, and the grid keeps the same x as
        // the camera.
        Assert.True(cam.position.x > 3f && cam.position.x < 9.5f && Near(cam.position.x, grid.transform.position.x));
        Run("frames 60");
        // Eventually the camera trails the ship by exactly the 4-unit dead zone.
        Assert.True(Near(me.position.x - 4f, cam.position.x) && cam.position.x > 11f && Near(grid.transform.position.x, 9.6f));
    }

    [Fact]
    public void TrackerPointsAtOffScreenShip()
    {
        Lobby(); PadJoins(0, "left"); Mouse("TeamLeft"); Launch(true); Run("frames 1");
        ShipFunctions me = Human(4).functions;
        Renderer graphic = Find("Ship(Clone)#5/Graphic").GetComponent<Renderer>();
        GameObject[] trackers = All("PlayerTracker(Clone)");
        // Two trackers exist, one for each human ship, and both are hidden while the ships are on
        // screen.
        Assert.True(trackers.Length == 2 && !trackers.Any(t => t.activeSelf));

        Run("hold DownArrow", "frames 60", "release DownArrow", "frames 1");
        GameObject mine = Assert.Single(trackers, t => t.activeSelf);
        Vector3 edge = mine.transform.position;
        // Once the keyboard ship is off screen, only its own tracker shows, pinned at the bottom
        // edge.
        Assert.True(!graphic.isVisible && Near(edge.y, 24f / Screen.height) && edge.x > 0.05f && edge.x < 0.5f);

        // The ball deep in team one's half sends it to its defence points, some out of view.
        Find("Ball").transform.position = new Vector3(-25f, 0f, 0f);
        me.Destroy(4f, 10f);
        Run("frames 1"); Assert.False(mine.activeSelf);
        // Kills and respawns the ship up to five times until it comes back out of view. Each time,
        // the tracker must be shown exactly when the ship's graphic is not visible.
        for (int i = 0; i < 5 && !mine.activeSelf; i++)
        {
            Run("frames 200");
            Assert.True(!me.inRespawn && graphic.isVisible != mine.activeSelf);
            if (!mine.activeSelf) me.Destroy(4f, 10f);
        }
        Assert.True(mine.activeSelf);
    }

    [Fact]
    public void HeldBonusesShowUntilUsed()
    {
        Lobby(); PadJoins(0, "left"); Mouse("TeamLeft"); Launch(true);
        // Both ships park on a spawner and wait for its first bonus at 15 s.
        Run("hold RightArrow", "pad 0 stick left -0.447 0.894", "frames 60", "release RightArrow", "frames 141", "pad 0 stick left 0 0", "frames 700");
        ShipFunctions kb = Human(4).functions, p1 = Human(0).functions;
        GameObject[] slots = All("BonusDisplay(Clone)");
        // The two bonus slots are labelled in player order: pad first, then keyboard.
        Assert.Equal("p1 kb", string.Join(" ", slots.Select(s => s.transform.Find("Player").GetComponent<my3DText>().Text)));
        Material icon = Mat("Main Camera/BonusDisplay(Clone)#2/Bonus");
        // The keyboard slot shows its bonus type's icon in team 0's alternate colour. Picking up a
        // bonus plays its sound on MatchManager.
        Assert.True(icon.mainTexture.name == "Bonus" + kb.currentBonus.type && icon.color == M.infos.alternateTeamColors[0]);
        Assert.Contains("play Bonus" + p1.currentBonus.type + "Sound on MatchManager", AudioSource.played);

        Run("mousebutton 1 down", "frames 1", "mousebutton 1 up", "frames 1");
        // The right mouse button uses only the keyboard player's bonus and hides only its slot.
        // The left trigger does the same for the pad.
        Assert.True(kb.currentBonus == null && !slots[1].activeSelf && slots[0].activeSelf);
        Run("pad 0 trigger left 1", "frames 2", "pad 0 trigger left 0", "frames 1");
        Assert.True(p1.currentBonus == null && !slots[0].activeSelf);
    }

    [Fact]
    public void LaunchBalancesTeams()
    {
        Lobby(); PadJoins(0, "right"); Run("pad 1 connect", "frames 2"); Mouse("TeamRight"); Launch(false);
        PlayerInfo[] p = M.infos.players;
        // Pad 2 is connected but never joined, so slot 1 is filled by the computer.
        Assert.True(p[0].isPlayer && p[4].isPlayer && !p[1].isPlayer); // pad 2 chose none
        // The fixed seed makes the team split repeat exactly.
        Assert.Equal(new[] { 1, 0, 0, 0, 1, 0, 0, 1, 1, 1 }, p.Select(x => x.teamId));
        for (int team = 0; team < 2; team++)
        {
            // Within each team, AI ships never repeat a ship type, and none of them uses a ship a
            // human on that team has chosen.
            int[] ships = p.Where(x => x.teamId == team && !x.isPlayer).Select(x => x.ship).ToArray();
            Assert.Equal(ships.Length, ships.Distinct().Count());
            Assert.DoesNotContain(ships, s => p.Any(h => h.isPlayer && h.teamId == team && h.ship == s));
        }
    }

    [Fact]
    public void RespawnPointsFollowTheBall()
    {
        Open("game2"); Quiet();
        // Maps the next spawn position back to its group name by trimming the trailing digit from
        // the point's name.
        string Spawn(int team)
        {
            Vector3 at = M.GetNextSpawn(team);
            return Find("SpawnPoints").transform.Cast<Transform>().First(t => t.position == at).name.TrimEnd('1', '2', '3', '4', '5');
        }
        BallBehaviour ball = Ball();
        // The ball's x decides the groups: at -15 both teams attack, at 25 team 2 defends, and at
        // -25 team 1 defends.
        foreach (var (x, spawns) in new[] { (-15f, "Team1Attack Team2Attack"), (25f, "Team1Attack Team2Defense"), (-25f, "Team1Defense Team2Attack") })
        {
            ball.transform.position = new Vector3(x, 3f, 0f);
            Assert.Equal(spawns, Spawn(0) + " " + Spawn(1));
        }
        // The ball is put on a team-1 ship, which takes it. The groups then match the -25 case.
        ball.transform.position = M.ships[1][0].transform.position;
        Run("frames 1");
        Assert.Equal("1 Team1Defense Team2Attack", ball.takenByTeam + " " + Spawn(0) + " " + Spawn(1));
    }

    [Fact]
    public void ClockEndsTheMatchAndGoalsCountOfflineOrOnTheServerOnly()
    {
        Open("game2"); Quiet();
        Assert.Equal("3m 00s", Tx(Hud + "Timer"));
        M.Score(1); M.Score(2);
        // A one-second clock shows "0m 01s" after 30 frames and ends the match 30 frames later.
        M.infos.matchTime = 1;
        Run("frames 30"); Assert.Equal("0m 01s", Tx(Hud + "Timer"));
        Run("frames 30");
        Assert.Equal("01 team 2 win", Tx(Hud + "ScoreTeam2") + " " + Tx(Hud + "EndText"));
        Assert.True(Paused());
        // The end screen pauses the game and shows Resume disabled.
        Assert.Contains(GUI.lastFrame, c => c.text == "Resume" && !c.enabled);

        Network.InitializeServer(10, 25000, false);
        M.Score(0);
        Network.Disconnect();
        Run("room Far 1 10 far");
        // Score calls made as a client leave both scores at 01.
        Network.Connect(MasterServer.PollHostList()[0]);
        M.Score(0); M.Score(1);
        Assert.True(Network.isClient && Tx(Hud + "ScoreTeam1") == "01" && Tx(Hud + "ScoreTeam2") == "01");
    }

    [Fact]
    public void PauseBelongsToItsDevice()
    {
        Run("pad 0 connect", "pad 1 connect");
        Open("game2");
        // The keyboard pauses. Pad 1's start does not end a pause it did not begin, but Escape
        // does.
        Run("key Escape", "frames 2"); Press(1, "start");
        Assert.True(Paused());
        Run("key Escape", "frames 2");
        Assert.True(!M.gamePaused && Time.timeScale == 1f);
        // Pad 1 pauses. Escape and pad 0 then cannot resume, and pad 0's stick and A leave focus
        // empty. Only pad 1's start resumes.
        Press(1, "start"); Run("key Escape", "frames 2"); Press(0, "start"); Stick(0); Press(0, "a");
        Assert.True(Paused() && GUI.GetNameOfFocusedControl() == "");
        Press(1, "start");
        Assert.False(M.gamePaused);
        Press(0, "start"); Run("gui Resume", "frames 2");
        Assert.True(!M.gamePaused && Time.timeScale == 1f);

        // Two stick steps move pad 1's focus to Return/Restart. A then reloads the level, so
        // timeSinceLevelLoad starts again near zero.
        Press(1, "start"); Stick(1); Stick(1);
        Assert.Equal("Return/Restart", GUI.GetNameOfFocusedControl());
        Press(1, "a");
        Assert.True(!M.gamePaused && Time.timeScale == 1f && Time.timeSinceLevelLoad < 0.1f);
        // Quit from the pause menu loads guiTemp.
        Run("key Escape", "frames 2", "gui Quit", "frames 2");
        Assert.Equal("guiTemp", Application.loadedLevelName);
    }
}
