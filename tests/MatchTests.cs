using System.Linq;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>The local lobby and the local match (issue 4), driven as the start program drives them.</summary>
public class MatchTests : GameTest
{
    const string Pad2 = "Local Play/Pad2/", Hud = "Main Camera/HUD/";

    public MatchTests() { UnityEngine.Random.seed = 4; }

    void Open(string level) { Load(level); Run("frames 1"); }
    void Lobby() { Open("guiTemp"); Run("key Return", "frames 2"); }
    void Press(int pad, string button) { Run($"pad {pad} {button} down", "frames 2", $"pad {pad} {button} up", "frames 2"); }
    void Stick(int pad, float x) { Run($"pad {pad} stick left {x} 0", "frames 2", $"pad {pad} stick left 0 0", "frames 2"); }
    void PadJoins(int pad, string side) { Run($"pad {pad} connect", "frames 2"); Press(pad, "a"); Press(pad, side); }
    void MouseTeam(string arrow) { Run($"click \"Local Play/Mouse/{arrow}\"", "frames 1"); }

    // Return launches the match; quiet computer ships are switched off before their first frame.
    void Launch(bool quiet) { Run("key Return", "frames 2"); if (quiet) Quiet(); }

    static void Quiet() { foreach (ShipAI ai in Object.FindObjectsOfType<ShipAI>()) ai.enabled = false; }
    static ShipController Human(PlayerControl c) { return MatchManager.self.ships.realPlayers.First(p => p.controlType == c); }
    static string T(string path) { return Find(path).GetComponent<my3DText>().Text; }
    static bool On(string path) { return Find(path).activeSelf; }
    static BallBehaviour Ball() { return Find("Ball").GetComponent<BallBehaviour>(); }
    static PlayerInfo[] Players() { return MatchManager.self.infos.players; }
    static bool Paused() { return MatchManager.self.gamePaused; }
    static GameObject[] All(string name) { return Runtime.LiveObjects().Where(g => g.name == name).ToArray(); }

    [Fact]
    public void LobbyPadsAndMousePickShipsAndTeamsThenLaunch()
    {
        Lobby();
        var row = All("ShipDisplay(Clone)").Select(t => t.GetComponent<Renderer>().sharedMaterial.mainTexture.name);
        Assert.Equal("ShipArrow ShipBolt ShipComet ShipDart ShipEagle ShipFalcon QuestionMark QuestionMark", string.Join(" ", row));
        Assert.True(On("Local Play/Mouse") && !On("Local Play/Pad2"));

        Run("pad 1 connect", "frames 2");
        Assert.Equal("bolt", T(Pad2 + "ShipName"));
        Press(1, "left"); // wraps from arrow to falcon
        Press(1, "left");
        Assert.Equal("falcon", T(Pad2 + "ShipName"));
        Assert.Equal(0.8f, Find(Pad2 + "Speed/Value").GetComponent<Renderer>().sharedMaterial.GetFloat("_Power"), 3);
        Press(1, "a");
        Assert.Equal("select team", T(Pad2 + "Select"));
        Press(1, "right");
        Assert.True(On(Pad2 + "OK"));
        Press(1, "b");
        Assert.Equal("select ship", T(Pad2 + "Select"));
        Press(1, "b");
        Assert.True(On("Main Menu") && !On("Local Play"));

        Run("key Return", "frames 2", "key Escape", "frames 2");
        Assert.True(On("Main Menu"));
        Run("key Return", "frames 2", "pad 1 disconnect", "frames 2");
        Assert.False(On("Local Play/Pad2"));
        PadJoins(1, "right");
        Run("click \"Local Play/ShipDisplay(Clone)#3\"", "frames 1");
        MouseTeam("TeamLeft");
        Assert.Equal("comet", T("Local Play/Mouse/ShipName"));
        Press(1, "start");

        PlayerInfo[] p = Players();
        Assert.True(p[1].isPlayer && p[1].control == (PlayerControl)1 && p[1].teamId == 1 && p[1].ship == 1);
        Assert.True(p[4].isPlayer && p[4].control == PlayerControl.Keyboard && p[4].teamId == 0 && p[4].ship == 2);
        Assert.Equal(2, MatchManager.self.ships.realPlayers.Count);
    }

    [Fact]
    public void MatchSpawnsHumanAndComputerShips()
    {
        Lobby();
        MouseTeam("TeamRight");
        Launch(false);
        ShipController me = Assert.Single(MatchManager.self.ships.realPlayers);
        Assert.True(me.transform.position == new Vector3(6f, 0f, 0f) && me.functions.color == Color.green);
        Assert.NotNull(me.GetComponentInChildren<PlayerTracker>());
        Assert.Equal(9, Object.FindObjectsOfType<ShipAI>().Length);
        Assert.All(MatchManager.self.ships.GetShipFunctions(0), s => Assert.True(s.color == Color.red && s.transform.position.x < 0f));
        Assert.Same(me.transform, Camera.main.GetComponent<CameraFollow>().target);
    }

    [Fact]
    public void KeyboardShipMovesCoastsAimsAndShoots()
    {
        Lobby();
        MouseTeam("TeamRight");
        Launch(true);
        ShipController me = Human(PlayerControl.Keyboard);
        Rigidbody body = me.GetComponent<Rigidbody>();
        Run("hold UpArrow", "frames 30");
        float early = body.velocity.y;
        Run("frames 30");
        Assert.True(early > 0.1f && early < 0.6f * me.functions.maxSpeed && Mathf.Abs(body.velocity.y - me.functions.maxSpeed) < 0.01f);
        Run("release UpArrow", "frames 20");
        Assert.InRange(body.velocity.y, 0.1f, 1f);
        Run("frames 60");
        Assert.Equal(Vector3.zero, body.velocity);

        Run("mouse 30 40", "frames 1");
        Assert.Equal(new Vector3(3f, 4f, 0f), global::Cursor.self.position);
        Assert.Equal(360f - 36.87f, me.transform.eulerAngles.z, 1);
        Run("mousebutton 0 down", "frames 60", "mousebutton 0 up", "frames 1");
        Assert.Equal(10, AudioSource.played.Count(s => s.StartsWith("play ShipEagleSound")));
    }

    [Fact]
    public void PadShipThrottlesThrowsShootsAndVibrates()
    {
        Lobby();
        PadJoins(0, "right");
        Launch(true);
        ShipController pad = Human((PlayerControl)0);
        ShipFunctions ship = pad.functions;
        Run("pad 0 stick left 0 0.5", "frames 3");
        Assert.Equal(0.5f * ship.maxSpeed, pad.GetComponent<Rigidbody>().velocity.y, 3);
        Run("pad 0 stick left -1 0", "frames 80", "pad 0 stick left 0 0", "frames 1");
        Assert.True(ship.haveBall);
        Run("pad 0 stick right 0 1", "frames 3", "pad 0 stick right 0 0", "pad 0 trigger right 1", "frames 32");
        Assert.True(Mathf.Abs(ship.charge - 0.5f) < 0.01f && GamePad.GetVibration(0).left == ship.charge);
        Run("pad 0 trigger right 0", "frames 2");
        Vector3 v = Find("Ball").GetComponent<Rigidbody>().velocity;
        Assert.True(!ship.haveBall && v.y > 9f && Mathf.Abs(v.x) < 0.01f);

        Run("pad 0 stick right -1 0", "frames 3");
        Assert.True(GamePad.GetVibration(0).left == 0.2f && Mathf.Abs(pad.transform.eulerAngles.z - 90f) < 0.1f);
        Run("frames 1");
        Assert.Equal(0f, GamePad.GetVibration(0).left);
    }

    [Fact]
    public void ThrownBallScoresAndGlidesBack()
    {
        Lobby();
        MouseTeam("TeamRight");
        Launch(true);
        ShipController me = Human(PlayerControl.Keyboard);
        BallBehaviour ball = Ball();
        Rigidbody body = ball.GetComponent<Rigidbody>();
        Run("hold LeftArrow", "frames 260", "release LeftArrow", "frames 1");
        Assert.True(ball.isTaken && ball.takenBy == me.functions);
        Assert.Equal(me.transform.position, ball.transform.position);

        Run("mouse -100 0", "mousebutton 0 down", "frames 70");
        GameObject bar = me.transform.Find("ChargeBar").gameObject;
        Assert.True(bar.activeSelf && bar.GetComponent<Renderer>().material.GetFloat("_Power") == 1f);
        Run("mousebutton 0 up", "frames 1");
        Assert.True(!ball.isTaken && Mathf.Abs(body.velocity.x + 20f) < 0.01f);
        Run("frames 30");
        Assert.InRange(-body.velocity.x, 11f, 13f);
        Run("frames 40");
        Assert.Equal("00 01", T(Hud + "ScoreTeam1") + " " + T(Hud + "ScoreTeam2"));
        Assert.True(ball.inReset);
        Run("frames 30");
        Assert.True(!ball.inReset && Vector3.Distance(ball.startPosition, ball.transform.position) < 0.5f);
    }

    [Fact]
    public void ClockRunsOutAndNamesTheResult()
    {
        Open("game2");
        Quiet();
        Assert.Equal("3m 00s", T(Hud + "Timer"));
        Run("frames 60");
        Assert.Equal("2m 59s", T(Hud + "Timer"));
        MatchManager.self.infos.matchTime = 2;
        Run("frames 30");
        Assert.Equal("0m 01s", T(Hud + "Timer"));
        Run("frames 32");
        Assert.Equal(" ex aequo", T(Hud + "EndText"));
        Assert.True(Paused() && Time.timeScale == 0f);
        Assert.Contains(GUI.lastFrame, c => c.text == "Resume" && !c.enabled);
    }

    [Fact]
    public void ComputerShipsPlayTheBall()
    {
        Open("game2");
        Assert.True(Object.FindObjectsOfType<ShipAI>().Length == 10 && MatchManager.self.ships.realPlayers.Count == 0);
        BallBehaviour ball = Ball();
        Run("frames 5");
        ball.transform.position = Find("Arena/GoalTeam1").transform.position;
        Run("frames 2");
        Assert.True(ball.inReset);
        Assert.All(Object.FindObjectsOfType<SimpleAI2D>(), a => Assert.Equal(ball.startPosition, a.StaticObjective));

        var teams = new System.Collections.Generic.HashSet<int>();
        for (int i = 0; i < 600 && !ball.isTaken; i++)
        {
            Run("frames 1");
            foreach (MissileMotion m in Object.FindObjectsOfType<MissileMotion>()) teams.Add(m.idTeam);
        }
        Assert.True(ball.isTaken && teams.Count == 2);
        Run("frames 1");
        ShipFunctions carrier = ball.takenBy;
        Assert.Same(MatchManager.self.goals[(carrier.idTeam + 1) % 2].transform, carrier.GetComponent<SimpleAI2D>().Objective);
    }

    [Fact]
    public void CameraDeadZoneAndGridLimits()
    {
        Open("guiTemp");
        Run("click \"Main Menu/Options\"", "frames 3", "click \"Options/Quality/LeftArrow\"", "frames 2", "key Escape", "frames 2",
            "click \"Main Menu/Local\"", "frames 2");
        MouseTeam("TeamRight");
        Launch(true);
        VectorGrid grid = Object.FindObjectOfType<VectorGrid>();
        Assert.True(grid.m_GridWidth == 48 && grid.m_GridHeight == 27 && grid.m_ThickLineWidth == 1.5f && grid.m_GridScale > 1.33f);
        Transform cam = Camera.main.transform, me = Human(PlayerControl.Keyboard).transform;
        Assert.Equal(new Vector3(2f, 0f, -20f), cam.position);

        Run("hold UpArrow", "frames 30", "release UpArrow", "frames 30");
        Assert.True(me.position.y > 0.5f && me.position.y < 2.4f && cam.position.y == 0f);
        Run("hold RightArrow", "frames 80");
        Assert.True(cam.position.x > 3f && cam.position.x < 9.5f && Mathf.Abs(cam.position.x - grid.transform.position.x) < 0.001f);
        Run("frames 60");
        Assert.True(Mathf.Abs(me.position.x - 4f - cam.position.x) < 0.001f && cam.position.x > 11f);
        Assert.Equal(9.6f, grid.transform.position.x, 3);
    }

    [Fact]
    public void TrackerFollowsOffScreenShip()
    {
        Lobby();
        PadJoins(0, "left");
        MouseTeam("TeamLeft");
        Launch(true);
        Run("frames 1");
        ShipFunctions me = Human(PlayerControl.Keyboard).functions;
        Renderer graphic = me.transform.Find("Graphic").GetComponent<Renderer>();
        GameObject[] trackers = All("PlayerTracker(Clone)");
        Assert.True(trackers.Length == 2 && !trackers.Any(t => t.activeSelf));

        Run("hold DownArrow", "frames 60", "release DownArrow", "frames 1");
        Assert.False(graphic.isVisible);
        GameObject mine = Assert.Single(trackers, t => t.activeSelf);
        Vector3 edge = mine.transform.position;
        Assert.True(Mathf.Abs(edge.y - 24f / Screen.height) < 0.001f && edge.x > 0.05f && edge.x < 0.5f);

        // With the free ball deep in team one's half, its ships respawn at the defence points, some out of view.
        Find("Ball").transform.position = new Vector3(-25f, 0f, 0f);
        me.Destroy(4f, 10f);
        Run("frames 1");
        Assert.False(mine.activeSelf);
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
        Lobby();
        PadJoins(0, "left");
        MouseTeam("TeamLeft");
        Launch(true);
        // Both ships park on a spawner (keyboard at -16,-12 and pad at -6,0) and wait for its first bonus at 15 s.
        Run("hold RightArrow", "pad 0 stick left -0.447 0.894", "frames 60", "release RightArrow", "frames 141", "pad 0 stick left 0 0", "frames 700");
        ShipFunctions kb = Human(PlayerControl.Keyboard).functions, p1 = Human((PlayerControl)0).functions;
        Assert.True(kb.currentBonus != null && p1.currentBonus != null);
        GameObject[] slots = All("BonusDisplay(Clone)");
        Assert.Equal(new[] { "p1", "kb" }, slots.Select(s => s.transform.Find("Player").GetComponent<my3DText>().Text));
        Material icon = slots[1].transform.Find("Bonus").GetComponent<Renderer>().sharedMaterial;
        Assert.True(icon.mainTexture.name == "Bonus" + kb.currentBonus.type && icon.color == MatchManager.self.infos.alternateTeamColors[0]);
        Assert.Contains("play Bonus" + p1.currentBonus.type + "Sound on MatchManager", AudioSource.played);

        Run("mousebutton 1 down", "frames 1", "mousebutton 1 up", "frames 1");
        Assert.True(kb.currentBonus == null && !slots[1].activeSelf && slots[0].activeSelf);
        Run("pad 0 trigger left 1", "frames 2", "pad 0 trigger left 0", "frames 1");
        Assert.True(p1.currentBonus == null && !slots[0].activeSelf);
    }

    [Fact]
    public void LaunchBalancesComputerPlayers()
    {
        Lobby();
        PadJoins(0, "right");
        Run("pad 1 connect", "frames 2");
        MouseTeam("TeamRight");
        Launch(false);
        PlayerInfo[] p = Players();
        Assert.True(p[0].isPlayer && p[4].isPlayer && !p[1].isPlayer);
        Assert.Equal(new[] { 1, 0, 0, 0, 1, 0, 0, 1, 1, 1 }, p.Select(x => x.teamId));
        for (int team = 0; team < 2; team++)
        {
            int[] ships = p.Where(x => x.teamId == team && !x.isPlayer).Select(x => x.ship).ToArray();
            Assert.Equal(ships.Length, ships.Distinct().Count());
            Assert.DoesNotContain(ships, s => p.Any(h => h.isPlayer && h.teamId == team && h.ship == s));
        }
        Assert.Equal(5, MatchManager.self.ships[0].Count);
    }

    [Fact]
    public void RespawnPointsFollowTheBall()
    {
        Open("game2");
        Quiet();
        string Spawn(int team)
        {
            Vector3 at = MatchManager.self.GetNextSpawn(team);
            return Find("SpawnPoints").transform.Cast<Transform>().First(t => t.position == at).name;
        }
        string[] cycle = Enumerable.Range(0, 5).Select(i => Spawn(0)).ToArray();
        Assert.True(cycle.Distinct().Count() == 5 && cycle.All(n => n.StartsWith("Team1Attack")));
        BallBehaviour ball = Ball();
        var cases = new[] { (-15f, "Team1Attack", "Team2Attack"), (25f, "Team1Attack", "Team2Defense"), (-25f, "Team1Defense", "Team2Attack") };
        foreach (var (x, one, two) in cases)
        {
            ball.transform.position = new Vector3(x, 3f, 0f);
            Assert.StartsWith(one, Spawn(0));
            Assert.StartsWith(two, Spawn(1));
        }
        ball.transform.position = MatchManager.self.ships[1][0].transform.position;
        Run("frames 1");
        Assert.Equal("1 Team1Defense Team2Attack", ball.takenByTeam + " " + Spawn(0).Substring(0, 12) + " " + Spawn(1).Substring(0, 11));
    }

    [Fact]
    public void ScoresCountOfflineAndOnServerOnly()
    {
        Open("game2");
        Quiet();
        MatchManager.self.infos.matchTime = 1;
        MatchManager.self.Score(1);
        MatchManager.self.Score(2);
        Run("frames 60");
        Assert.Equal("01 team 2 win", T(Hud + "ScoreTeam2") + " " + T(Hud + "EndText"));

        Network.InitializeServer(10, 25000, false);
        MatchManager.self.Score(0);
        Assert.Equal("01", T(Hud + "ScoreTeam1"));
        Network.Disconnect();
        Run("room Far 1 10 far", "frames 1");
        Network.Connect(MasterServer.PollHostList()[0]);
        Run("frames 1");
        Assert.True(Network.isClient);
        MatchManager.self.Score(0);
        MatchManager.self.Score(1);
        Assert.Equal("01 01", T(Hud + "ScoreTeam1") + " " + T(Hud + "ScoreTeam2"));
    }

    [Fact]
    public void OnlyThePausingDeviceResumesAndThePausingPadRestarts()
    {
        Run("pad 0 connect", "pad 1 connect");
        Open("game2");
        Run("key Escape", "frames 2");
        Press(1, "start");
        Assert.True(Paused() && Time.timeScale == 0f);
        Run("key Escape", "frames 2");
        Assert.True(!Paused() && Time.timeScale == 1f);
        Press(1, "start");
        Run("key Escape", "frames 2");
        Press(0, "start");
        Stick(0, 1f);
        Press(0, "a");
        Assert.True(Paused() && GUI.GetNameOfFocusedControl() == "");
        Press(1, "start");
        Assert.False(Paused());
        Press(0, "start");
        Run("gui Resume", "frames 2");
        Assert.True(!Paused() && Time.timeScale == 1f);

        Press(1, "start");
        Stick(1, 1f);
        Stick(1, 1f);
        Assert.Equal("Return/Restart", GUI.GetNameOfFocusedControl());
        Press(1, "a");
        Assert.True(!Paused() && Time.timeScale == 1f && Time.timeSinceLevelLoad < 0.1f);
        Run("key Escape", "frames 2", "gui Quit", "frames 2");
        Assert.Equal("guiTemp", Application.loadedLevelName);
    }
}
