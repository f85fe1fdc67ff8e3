// The match level `game2` as its scene file would hold it: the arena in the XY plane (the camera looks
// along +z), the ball, goals and spawn points, MatchManager with its siblings, the camera with its HUD,
// grid and graphics settings, the virtual cursor, the music, bonus spawners and the FPS display.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class GameScene
{
    // The arena spans x -30..30 and y -17..17; team one (id 0) defends the goal at -x, team two the one at +x.
    const float HalfWidth = 30f, HalfHeight = 17f, GoalHeight = 10f;
    const int BallLayer = 10;

    static readonly Vector2[] TeamOneAttack = { new Vector2(-6f, 0f), new Vector2(-10f, 7f), new Vector2(-10f, -7f), new Vector2(-16f, 12f), new Vector2(-16f, -12f) };
    static readonly Vector2[] TeamOneDefense = { new Vector2(-24f, 0f), new Vector2(-22f, 7f), new Vector2(-22f, -7f), new Vector2(-20f, 12f), new Vector2(-20f, -12f) };
    static readonly Vector2[] BonusSpots = { new Vector2(-12f, 12f), new Vector2(12f, 12f), new Vector2(-12f, -12f), new Vector2(12f, -12f) };

    public static void Build()
    {
        Common.Persistent();
        GamePrefabs prefabs = GamePrefabs.Build();

        // Arena: four walls (non-trigger boxes) and the two goals in front of the side walls.
        GameObject arena = Assets.Obj("Arena");
        Material wallMat = GamePrefabs.Mat("Wall", Color.white);
        Transform left = Wall("LeftWall", arena, new Vector3(-HalfWidth - 0.5f, 0f), new Vector3(1f, 2f * HalfHeight + 2f, 2f), wallMat);
        Transform right = Wall("RightWall", arena, new Vector3(HalfWidth + 0.5f, 0f), new Vector3(1f, 2f * HalfHeight + 2f, 2f), wallMat);
        Transform top = Wall("TopWall", arena, new Vector3(0f, HalfHeight + 0.5f), new Vector3(2f * HalfWidth + 2f, 1f, 2f), wallMat);
        Transform bottom = Wall("BottomWall", arena, new Vector3(0f, -HalfHeight - 0.5f), new Vector3(2f * HalfWidth + 2f, 1f, 2f), wallMat);
        GameObject goalOne = Goal("GoalTeam1", arena, 0, -HalfWidth + 0.5f);
        GameObject goalTwo = Goal("GoalTeam2", arena, 1, HalfWidth - 0.5f);

        // The vector grid lies at z 0 under the arena; CameraFollow takes it under the camera in its Start.
        GameObject gridObject = Assets.Obj("VectorGrid");
        VectorGrid grid = gridObject.AddComponent<VectorGrid>();
        grid.m_GridWidth = 64;
        grid.m_GridHeight = 36;
        grid.m_GridScale = 1f;

        // The ball, at the centre, on its own layer, reset when it leaves the walls' bounds.
        GameObject ball = Assets.Obj("Ball");
        ball.tag = "Ball";
        ball.layer = BallLayer;
        GamePrefabs.Render(ball, GamePrefabs.Mat("Ball", Color.white));
        GamePrefabs.Sphere(ball, 0.5f, false);
        GamePrefabs.Body(ball);
        GamePrefabs.Force(ball, 0.2f, 1.5f, grid);
        BallBehaviour ballBehaviour = ball.AddComponent<BallBehaviour>()
            .Set("_centerTimer", 0.25f).Set("_releaseForce", 20f).Set("_restTime", 0.5f).Set("_resetTime", 0.5f)
            .Set("_leftWall", left).Set("_rightWall", right).Set("_topWall", top).Set("_bottomWall", bottom);
        GamePrefabs.Net(ball, ballBehaviour);

        // Spawn points of both teams, in attack and in defence.
        GameObject spawns = Assets.Obj("SpawnPoints");
        Transform[] oneAttack = Spawns("Team1Attack", spawns, 0, TeamOneAttack, 1f);
        Transform[] oneDefense = Spawns("Team1Defense", spawns, 0, TeamOneDefense, 1f);
        Transform[] twoAttack = Spawns("Team2Attack", spawns, 1, TeamOneAttack, -1f);
        Transform[] twoDefense = Spawns("Team2Defense", spawns, 1, TeamOneDefense, -1f);

        // Bonus spawners: a trigger tagged Bonus that spawns a bonus 15 s after the last one was taken.
        GameObject spawners = Assets.Obj("BonusSpawners");
        for (int i = 0; i < BonusSpots.Length; i++)
        {
            GameObject s = Assets.Obj("BonusSpawner" + (i + 1), spawners.transform, BonusSpots[i]);
            s.tag = "Bonus";
            GamePrefabs.Sphere(s, 0.7f, true);
            GamePrefabs.Net(s, null);
            s.AddComponent<BonusSpawner>().Set("_spawnDelta", 15f).Set("_bonusBase", prefabs.bonus).Set("_minePrefab", prefabs.mine);
        }

        Camera camera = CameraAndHud(grid, out my3DText timer, out my3DText scoreOne, out my3DText scoreTwo, out my3DText endText);

        // MatchManager and the siblings it and the others GetComponent.
        GameObject manager = Assets.Obj("MatchManager");
        manager.AddComponent<AudioSource>().playOnAwake = false;
        manager.AddComponent<ShipManager>()
            .Set("_shipBasePrefab", prefabs.ship).Set("_playerTrackerBase", prefabs.playerTracker).Set("_mobileJoystickPrefab", null);
        // Bits of row i: the bonus types that can stay applied with type i (BouncingFire, DoubleFire,
        // GigaLaser, Mine, SuperSpeed, TripleFire). Fire modes exclude each other; a type excludes itself,
        // except the instant mine.
        manager.AddComponent<BonusCombinationMatrix>().Set("_matrix", new[] { 62, 25, 25, 63, 47, 25 });
        manager.AddComponent<BonusList>();
        var textures = new Texture[6];
        var sounds = new AudioClip[6];
        for (int i = 0; i < 6; i++)
        {
            textures[i] = Assets.Texture("Bonus" + (BonusType)i);
            sounds[i] = Assets.Clip("Bonus" + (BonusType)i + "Sound", 0.5f);
        }
        manager.AddComponent<BonusManager>()
            .Set("_bonusDisplayPrefab", prefabs.bonusDisplay).Set("_bonusTextures", textures).Set("_bonusSound", sounds)
            .Set("_bonusSource", manager.GetComponent<AudioSource>()).Set("_bonusMat", GamePrefabs.Mat("BonusDisplay", Color.white));
        MatchManager match = manager.AddComponent<MatchManager>()
            .Set("_scoresText", new[] { scoreOne, scoreTwo }).Set("_endText", endText).Set("_timerText", timer)
            .Set("_ball", ball).Set("_goals", new[] { goalOne, goalTwo })
            .Set("_teamOneAttack", SpawnList(oneAttack)).Set("_teamOneDefense", SpawnList(oneDefense))
            .Set("_teamTwoAttack", SpawnList(twoAttack)).Set("_teamTwoDefense", SpawnList(twoDefense));
        GamePrefabs.Net(manager, match);

        // The virtual cursor the keyboard-and-mouse player aims with.
        Assets.Obj("Cursor", null, null, typeof(global::Cursor));

        // Music: the intro once, then the loop on the second source.
        GameObject music = Assets.Obj("Music");
        music.AddComponent<AudioSource>().playOnAwake = false;
        AudioSource loop = music.AddComponent<AudioSource>();
        loop.playOnAwake = false;
        // The loop's source loops and starts silent; LoopWithIntro turns it up.
        loop.loop = true;
        loop.volume = 0f;
        music.AddComponent<LoopWithIntro>().Set("_intro", Assets.Clip("MatchIntro", 8f)).Set("_loop", Assets.Clip("MatchLoop", 60f));

        // Frame rate display in the screen's top left corner.
        GameObject fps = Assets.Obj("FPS", null, new Vector3(0.01f, 0.98f, 0f));
        GUIText fpsText = fps.AddComponent<GUIText>();
        fps.AddComponent<FPSDisplay>().Set("myText", fpsText).Set("fps", true);
    }

    static Transform Wall(string name, GameObject arena, Vector3 position, Vector3 size, Material material)
    {
        GameObject go = Assets.Obj(name, arena.transform, position);
        GamePrefabs.Render(go, material);
        GamePrefabs.Box(go, size, false);
        return go.transform;
    }

    static GameObject Goal(string name, GameObject arena, int team, float x)
    {
        GameObject go = Assets.Obj(name, arena.transform, new Vector3(x, 0f, 0f));
        GamePrefabs.Box(go, new Vector3(1f, GoalHeight, 2f), true);
        go.AddComponent<Goal>().Set("_idTeam", team);
        return go;
    }

    static Transform[] Spawns(string name, GameObject parent, int team, Vector2[] points, float side)
    {
        var list = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            GameObject go = Assets.Obj(name + (i + 1), parent.transform, new Vector3(points[i].x * side, points[i].y, 0f));
            go.AddComponent<SpawnPoint>().Set("_idTeam", team);
            list[i] = go.transform;
        }
        return list;
    }

    /// <summary>MatchManager's serialized list of its private ShipSpawn entries.</summary>
    static object SpawnList(Transform[] points)
    {
        Type entry = typeof(MatchManager).GetNestedType("ShipSpawn", BindingFlags.NonPublic);
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(entry));
        foreach (Transform t in points)
            list.Add(Activator.CreateInstance(entry, true).Set("position", t).Set("used", false));
        return list;
    }

    /// <summary>The main camera with CameraFollow, the graphics settings, and its HUD of 3D texts.</summary>
    static Camera CameraAndHud(VectorGrid grid, out my3DText timer, out my3DText scoreOne, out my3DText scoreTwo, out my3DText endText)
    {
        const float distance = 20f;
        GameObject go = Assets.Obj("Main Camera", null, new Vector3(0f, 0f, -distance));
        go.tag = "MainCamera";
        Camera camera = go.AddComponent<Camera>();
        CameraFollow follow = go.AddComponent<CameraFollow>()
            .Set("deltaX", 4f).Set("deltaY", 2.5f).Set("_gridLeftMax", -10f).Set("_gridRightMax", 9.6f)
            .Set("_distanceCamera", distance).Set("_target", null).Set("_grid", grid).Set("_gridScroll", true);

        Common.SaveInterface(go);
        go.AddComponent<GraphicManager>().Set("_vectorGrid", grid).Set("_camera", follow).Set("configName", "default")
            .Set("graphicConfigs", GraphicConfigs(distance));

        GameObject hud = Assets.Obj("HUD", go.transform);
        timer = Assets.Text("Timer", hud.transform, new Vector3(0f, 5f, 10f), "3m 00s", Color.white, 0.6f, TextAlign.Center);
        scoreOne = Assets.Text("ScoreTeam1", hud.transform, new Vector3(-6f, 5f, 10f), "00", Color.red, 0.8f, TextAlign.Center);
        scoreTwo = Assets.Text("ScoreTeam2", hud.transform, new Vector3(6f, 5f, 10f), "00", Color.blue, 0.8f, TextAlign.Center);
        endText = Assets.Text("EndText", hud.transform, new Vector3(0f, 1.5f, 10f), "", Color.white, 1f, TextAlign.Center);
        Assets.Text("Spectator Instructions", hud.transform, new Vector3(0f, -4.5f, 10f),
            "F: follow the ball   Left/Right: next target   H: HUD   I: instructions", Color.white, 0.25f, TextAlign.Center);
        return camera;
    }

    /// <summary>GraphicManager's private presets, one per grid resolution on PC.</summary>
    static object GraphicConfigs(float distance)
    {
        Type configType = typeof(GraphicManager).GetNestedType("GraphicConfig", BindingFlags.NonPublic);
        Type gridType = typeof(GraphicManager).GetNestedType("gridConfig", BindingFlags.NonPublic);
        float[] percent = { 0.5f, 0.75f, 1f, 1f };
        float[] thick = { 1f, 1.5f, 2f, 2.5f };
        Array configs = Array.CreateInstance(configType, 4);
        for (int i = 0; i < 4; i++)
        {
            object grid = Activator.CreateInstance(gridType, true)
                .Set("configFor", (GraphicManager.GridResolution)i).Set("ThickLineWidth", thick[i]).Set("ThinLineWidth", thick[i] / 2f)
                .Set("percentGrid", percent[i]).Set("addGridWidth", 0).Set("addGridHeight", 0).Set("scaleMultiplier", 1f / percent[i])
                .Set("camDistance", distance).Set("deltaXMultiplier", 1f).Set("deltaYMultiplier", 1f)
                .Set("smoothGrid", 0f).Set("position", Vector3.zero);
            object config = Activator.CreateInstance(configType, true)
                .Set("_ConfigName", ((GraphicManager.GridResolution)i).ToString()).Set("sys", GraphicManager.SystemName.PC)
                .Set("_GridResolution", grid).Set("_Antialiasing", (GraphicManager.Antialiasing)Math.Min(i, 3))
                .Set("_FullScreen", GraphicManager.FullScreen.FullScreen).Set("_AnisotropicLevel", (GraphicManager.AnisotropicLvl)Math.Min(i, 2))
                .Set("_VSyncMode", GraphicManager.VSync.EveryFrame).Set("_TextureQuality", (GraphicManager.TextureQuality)i);
            configs.SetValue(config, i);
        }
        return configs;
    }
}
