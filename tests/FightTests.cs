/*
 * Checks combat in game2 by driving the start program's commands through the GameTest helpers
 * Load, Run and Find. Almost every test calls Duel first. Duel fills MatchInfo, loads the level,
 * caches the two ships in me and foe, and switches off the foe's AI. Take and Use then hand out a
 * chosen bonus by seeding UnityEngine.Random before the spawner draws. The remaining helpers move
 * objects, fire, and read state, including the private _life field by reflection. The spectator
 * test loads its own match and never sets me or foe.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// Shots, hits, respawn, bonuses, spectator camera and effect scripts in game2.
public class FightTests : GameTest
{
    /// <summary>
    /// Both fields are set by Duel and stay null in a test that skips it.
    /// </summary>
    ShipFunctions me, foe;

    // game2 with the keyboard player (team 0, ship 0) and a still computer ship (team 1, ship 1) set
    // in MatchInfo as the lobby does, put where given, the player aiming up.
    void Duel(float x, float y, float foeX, float foeY)
    {
        Load("splash");
        // Index 0 is the keyboard player on team 0 and index 1 a computer ship on team 1.
        // MatchManager.self.ships[team][0] reads them back below.
        One<MatchInfo>().players = new[]
        {
            new PlayerInfo { isPlayer = true, control = PlayerControl.Keyboard },
            new PlayerInfo { ship = 1, unlockedIndex = 1, teamId = 1 },
        };
        // Two frames run before MatchManager.self.ships is read, so the level has started.
        Run("level game2", "frames 2");
        me = MatchManager.self.ships[0][0].GetComponent<ShipFunctions>();
        foe = MatchManager.self.ships[1][0].GetComponent<ShipFunctions>();
        // Only the AI component is turned off, so the foe still takes hits, dies and respawns, but
        // never moves or fires on its own.
        foe.GetComponent<ShipAI>().enabled = false;
        Put(me, x, y);
        Put(foe, foeX, foeY);
        // The cursor goes straight above the player, which is the upward aim the tests start from.
        Run("mouse 0 50", "frames 1");
    }

    // The ship takes that bonus from the first spawner, its draw seeded and its 15 s up.
    void Take(ShipFunctions ship, BonusType type)
    {
        int seed = 0;
        // Tries seeds 1, 2, 3 and so on until the first Range(0, 6) draw equals the bonus type as
        // an int. Range(0, 6) on ints gives 0 to 5, so only the first six BonusType values can be
        // found.
        do Random.seed = ++seed; while (Random.Range(0, 6) != (int)type);
        // Reseeding with the found seed makes the next Range(0, 6) draw give the same value again.
        Random.seed = seed;
        Find("BonusSpawners/BonusSpawner1").GetComponent<BonusSpawner>().Set("_timer", 15f);
        Wait(1);
        Vector3 at = ship.transform.position;
        // The ship is moved onto the offered bonus for one frame to pick it up, then put back so
        // the test's layout is kept.
        ship.transform.position = All<BonusBase>().Last().transform.position;
        Wait(1);
        ship.transform.position = at;
    }

    void Wait(int frames) { Run("frames " + frames); }
    /// <summary>
    /// The button is pressed for exactly one frame. The optional wait then lets the shot travel
    /// before the test looks at it.
    /// </summary>
    void Fire(int frames = 0) { Run("mousebutton 0 down", "frames 1", "mousebutton 0 up", "frames " + frames); }
    /// <summary>
    /// Use grants the bonus to the player, then presses the right mouse button for one frame to
    /// trigger it.
    /// </summary>
    void Use(BonusType type) { Take(me, type); Run("mousebutton 1 down", "frames 1", "mousebutton 1 up"); }
    static void Put(Component c, float x, float y) { c.transform.position = new Vector3(x, y); }
    static Vector3 At(Component c) { return c.transform.position; }
    static void Ball(Vector3 at) { Find("Ball").transform.position = at; }
    static T One<T>() where T : Object { return Object.FindObjectOfType<T>(); }
    static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
    /// <summary>
    /// Laser missiles are left out, so Shots only returns ordinary projectiles.
    /// </summary>
    static MissileMotion[] Shots() { return All<MissileMotion>().Where(m => !m.isLaser).ToArray(); }
    /// <summary>
    /// Angles are rounded to whole degrees so exact values such as 7 and 353 can be compared.
    /// </summary>
    static float[] Angles() { return Shots().Select(s => Mathf.Round(s.transform.eulerAngles.z)).ToArray(); }
    static Vector3 Speed(Component c) { return c.GetComponent<Rigidbody>().velocity; }
    static T Part<T>(Component c, string child) { return c.transform.FindChild(child).GetComponent<T>(); }
    /// <summary>
    /// Reads the private _life field by reflection. It throws if ShipFunctions has no such field or
    /// it is not an int.
    /// </summary>
    static int Life(ShipFunctions s) { return (int)typeof(ShipFunctions).GetField("_life", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s); }
    /// <summary>
    /// Returns the five points name1 to name5 under SpawnPoints, in that order.
    /// </summary>
    static Vector3[] Points(string name) { return Enumerable.Range(1, 5).Select(i => Find("SpawnPoints/" + name + i).transform.position).ToArray(); }
    /// <summary>
    /// The check passes when the distance to (x, y, 0) is under 0.01, so z counts toward the
    /// distance.
    /// </summary>
    static void Near(float x, float y, Vector3 v) { Assert.True(Vector3.Distance(new Vector3(x, y), v) < 0.01f, v.ToString()); }

    [Fact]
    public void ShotsFlyTillAnEnemyOrAWall()
    {
        Duel(10, -10, 10, 0);
        // The player at (10, -10) fires upward. Six frames later the shot sits at (10, -8), still
        // short of the foe at (10, 0).
        Fire(6);
        MissileMotion shot = Shots().Single();
        Near(10, -8, At(shot));
        Wait(30);
        Assert.False(shot);
        // One hit costs the foe 8 of its 24 life.
        Assert.Equal(24 - 8, Life(foe));
        // The cursor moves to the right, so the next shot flies along +x at speed 20. It must then
        // end at a wall within 15 frames.
        Run("mouse 50 -50");
        Fire(50);
        shot = Shots().Single();
        Near(20, 0, Speed(shot));
        Wait(15);
        Assert.False(shot);
    }

    [Fact]
    public void ShotDownShipsExplodeDropAllAndJumpBack()
    {
        Duel(10, -6, 10, 0);
        int died = 0, back = 0;
        foe.onDeath += s => died++;
        foe.onRespawn += s => back++;
        // The foe uses a SuperSpeed, then holds a DoubleFire, then grabs the ball two frames
        // later. The test can then check that death clears all three.
        Take(foe, BonusType.SuperSpeed);
        foe.UseBonus();
        Take(foe, BonusType.DoubleFire);
        Ball(At(foe));
        Wait(2);
        Renderer shield = Part<Renderer>(foe, "Shield");
        // Each shot costs 8, so three shots take the foe from 24 to 16, to 8, then to 0.
        Fire(20);
        Assert.Equal(16, Life(foe));
        Assert.Equal("RGBA(0.743, 0.343, 0.714, 0.500)", shield.sharedMaterial.color.ToString());
        Fire(20);
        Assert.False(shield.enabled);
        Fire(20);
        Assert.Equal(1, died);
        VectorGridForce boom = One<GridWaveEffect>().GetComponent<VectorGridForce>();
        // The explosion's light, grid colour and radius are checked together. One<GridWaveEffect>
        // assumes this is the only wave alive.
        Assert.True(boom.GetComponentInChildren<Light>().color == Color.blue && boom.m_Color == Color.blue && boom.m_Radius == 4f);
        Assert.False(Part<Renderer>(foe, "Graphic").enabled || foe.GetComponent<Collider>().enabled);
        Assert.False(foe.haveBall || One<BallBehaviour>().isTaken);
        Assert.True(foe.currentBonus == null && foe.appliedBonuses.Count == 0);
        // The dead foe is moved at once to one of the five Team2Attack points.
        Assert.Contains(At(foe), Points("Team2Attack"));
        // After 180 frames the foe is back with full life, a shield and a collider.
        Wait(180);
        Assert.Equal(1, back);
        Assert.True(Life(foe) == 24 && shield.enabled && foe.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void SpawnersOfferABonus15SecondsAfterPickup()
    {
        Duel(0, -8, 10, 8);
        // The two waits fall on either side of the 15 s mark: no bonus before it, then one bonus
        // at each spawner's position.
        Wait(880);
        Assert.Empty(All<BonusBase>());
        Wait(30);
        BonusBase[] offered = All<BonusBase>();
        Assert.Equal(All<BonusSpawner>().Select(s => At(s)), offered.Select(b => At(b)));
        // The offered bonus turns 15 degrees per second of Time.time, wrapped to 360, compared to
        // one decimal place.
        Assert.Equal(15f * Time.time % 360f, offered[0].transform.eulerAngles.z, 1);
        // Held, lost, and ended at once when flagged instant (none of the six is).
        offered[2].Set("_instantEffect", true);
        // The player visits the first three bonuses in order. The first is held, the second is
        // lost because a bonus is already held, and the third ends at once.
        for (int i = 0; i < 3; i++)
        {
            me.transform.position = At(offered[i]);
            Wait(2);
        }
        Assert.Same(offered[0], me.currentBonus);
        Assert.False(offered[0].GetComponent<Renderer>().enabled || offered[1] || offered[2]);
        Put(me, 0, -8);
        // Only the spawners whose bonus was taken wait a new 15 s. The count rises only once that
        // time is past.
        Wait(876);
        Assert.Equal(2, All<BonusBase>().Length);
        Wait(30);
        Assert.Equal(5, All<BonusBase>().Length);
    }

    [Fact]
    public void DoubleFireShootsTwoAt7Degrees()
    {
        Duel(10, -8, 0, 8);
        Use(BonusType.DoubleFire);
        Fire();
        // Two shots at ±7 degrees from straight up; -7 reads back as 353.
        Assert.Equal(new[] { 7f, 353f }, Angles());
        Wait(300);
        // After 300 frames the bonus has run out and the ship is back to single shots.
        Assert.Equal(FireMode.Simple, me.fireMode);
    }

    [Fact]
    public void TripleFireShootsThreeAt0And15Degrees()
    {
        Duel(10, -8, 0, 8);
        Use(BonusType.TripleFire);
        Fire();
        // Three shots at 0 and ±15 degrees; -15 reads back as 345.
        Assert.Equal(new[] { 0f, 15f, 345f }, Angles());
        Wait(300);
        Assert.Equal(FireMode.Simple, me.fireMode);
    }

    [Fact]
    public void SuperSpeedRaisesSpeedAndTailForAWhile()
    {
        Duel(0, -8, 10, 8);
        Use(BonusType.SuperSpeed);
        // While the bonus runs, the tail's particle lifetime is 1 instead of 0.5.
        Assert.Equal(1f, me.tailParticles.startLifetime, 3);
        Run("hold RightArrow", "frames 70");
        // After 70 frames of holding right, the ship reaches the raised speed of 6. Once the bonus
        // ends, maxSpeed is back to 4.
        Assert.Equal(6f, Speed(me).x, 3);
        Run("release RightArrow", "frames 240");
        Assert.Equal(4f, me.maxSpeed, 3);
        Assert.Equal(0.5f, me.tailParticles.startLifetime, 3);
    }

    [Fact]
    public void AMineDestroysAnEnemyAndItsSoundBends()
    {
        Duel(-5, -8, 5, -8);
        Use(BonusType.Mine);
        MineFunctions mine = One<MineFunctions>();
        // The mine is laid at the player's own position and takes the player's colour, yellow.
        Assert.Equal(At(me), At(mine));
        Assert.Equal(Color.yellow, mine.color);
        Ball(At(foe));
        Wait(2);
        // The foe carries the ball onto the mine. One frame later it is respawning, the ball is
        // free, and the mine's collider is off.
        foe.transform.position = At(mine);
        Wait(1);
        Assert.True(foe.inRespawn);
        Assert.False(One<BallBehaviour>().isTaken || mine.GetComponent<Collider>().enabled);
        // The mine's own explosion, tinted on a copy of its material.
        Material tinted = All<GridWaveEffect>().Single(w => w.GetComponent<VectorGridForce>().m_Color == Color.yellow).GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(Color.yellow, tinted.color);
        AudioSource hum = mine.GetComponent<AudioSource>();
        Wait(29);
        // The hum keeps playing with its pitch starting below 0.1 and rising to between 0.4 and
        // 0.6 sixteen frames later. After 20 more frames the mine and the tinted material are both
        // gone.
        Assert.True(hum.isPlaying && hum.pitch < 0.1f);
        Wait(16);
        Assert.InRange(hum.pitch, 0.4f, 0.6f);
        Wait(20);
        Assert.False(mine || tinted);
    }

    [Fact]
    public void GigaLaserShiversThenHoldsTheShip()
    {
        Duel(10, -10, 4, 0);
        Use(BonusType.GigaLaser);
        Wait(45);
        // After 45 frames of charging, the ship's Graphic child is pushed off its resting spot and
        // the LaserSphere has grown to about 6.
        Assert.NotEqual(Vector3.zero, me.transform.FindChild("Graphic").localPosition);
        Assert.InRange(me.transform.FindChild("LaserSphere").localScale.x, 5.5f, 6.5f);
        // Holding up and firing while the beam is out moves nothing: the ship stays at y = -10 and
        // no shot appears.
        Run("frames 50", "hold UpArrow", "mousebutton 0 down", "frames 10", "release UpArrow", "mousebutton 0 up");
        GigaLaserVisual beam = One<GigaLaserVisual>();
        Assert.True(At(me).y == -10f && Shots().Length == 0);
        // Shots into the beam go; ships in it are hit, it goes on.
        foe.Shot(Vector2.right);
        Wait(20);
        Assert.Empty(Shots());
        Transform top = beam.transform.FindChild("Top");
        float reach = top.position.y;
        // The foe is put inside the beam. It starts respawning, and the beam keeps going, its Top
        // reaching higher than before.
        Put(foe, 10, 0);
        Wait(2);
        Assert.True(foe.inRespawn && top.position.y > reach);
        Wait(100);
        // After 100 more frames the beam is unparented from the ship and flies upward at 20. It is
        // destroyed 60 frames later.
        Assert.Null(beam.transform.parent);
        Near(0, 20, Speed(beam));
        Wait(60);
        Assert.False(beam);
    }

    [Fact]
    public void AnEnemyBeamStopsABeamWhileTouching()
    {
        // The foe at (7.9, 2) fires its beam to the right, across the line above the player at x =
        // 10.
        Duel(10, -8, 7.9f, 2);
        Take(foe, BonusType.GigaLaser);
        foe.Rotate(Vector2.right);
        foe.UseBonus();
        // The foe's beam gets a 58-frame head start, so it is still out when the player's beam
        // grows into it.
        Wait(58);
        Use(BonusType.GigaLaser);
        Wait(140);
        GigaLaserVisual mine = me.GetComponentInChildren<GigaLaserVisual>();
        Transform top = mine.transform.FindChild("Top");
        float y = top.position.y;
        // While the two beams touch, the player's beam stops and its Top stays below y = 1.5.
        Assert.True(!mine.moving && y < 1.5f);
        Wait(20);
        // Once the foe's beam is gone, the player's beam moves on and its Top climbs more than 1
        // unit in 20 frames.
        Assert.True(mine.moving && top.position.y > y + 1f);
    }

    [Fact]
    public void SpectatorCameraFliesFollowsStepsAndZooms()
    {
        Load("splash");
        MatchInfo info = One<MatchInfo>();
        // Both flags are set before game2 loads, so the level starts in spectator mode with no
        // local ship.
        info.isSpectator = info.networkMatch = true;
        Run("level game2", "frames 2");
        Transform cam = Find("Main Camera").transform;
        CameraFollow follow = cam.GetComponent<CameraFollow>();
        // Arrow keys fly the free camera: holding right for 30 frames moves it past x = 3.
        Run("hold RightArrow", "frames 30", "release RightArrow");
        Assert.True(cam.position.x > 3f);
        Run("key F", "frames 1");
        Assert.Same(MatchManager.self.ball.transform, follow.target);
        // With a ship followed, right and left arrows step through the ships. Two steps left from
        // ships[0][0] wrap to ships[1][4].
        Run("key RightArrow", "frames 1");
        Assert.Same(MatchManager.self.ships[0][0].transform, follow.target);
        Run("key LeftArrow", "frames 1", "key LeftArrow", "frames 1");
        Assert.Same(MatchManager.self.ships[1][4].transform, follow.target);
        Run("key F", "frames 1", "key H", "frames 1", "key I", "frames 1", "wheel 1", "frames 2");
        Assert.Null(follow.target);
        Assert.False(Find("Main Camera/HUD").activeSelf || Find("Main Camera/HUD/Spectator Instructions").activeSelf);
        Assert.Equal(-20f + 100f / 60f, cam.position.z, 3);
    }

    [Fact]
    public void EffectsFadeSwellTurnAndFollow()
    {
        Duel(10, -4, 10, 0);
        Run("mousebutton 0 down");
        // Fire is held until the first wave appears, then released. The wave is thirteen frames
        // old when checked.
        do Wait(1); while (!One<GridWaveEffect>());
        Run("mousebutton 0 up", "frames 13");
        GridWaveEffect wave = One<GridWaveEffect>();
        Light flash = wave.GetComponentInChildren<Light>();
        VectorGridForce force = wave.GetComponent<VectorGridForce>();
        Assert.Equal(10f, force.m_ForceScale, 3);
        // At t = 13/60 the light's intensity is 4 × (0.8 − t) ≈ 2.333. It is destroyed within 36
        // more frames, while the wave itself lasts 15 frames longer.
        Assert.Equal(4f * (0.8f - 13f / 60f), flash.intensity, 3);
        Wait(36);
        Assert.True(!flash && wave);
        Wait(15);
        Assert.False(wave);

        Transform shield = me.transform.FindChild("Shield");
        Quaternion start = shield.localRotation;
        // After the aim changes, the shield turns 90 degrees from its starting rotation within 30
        // frames. The tail's startRotation ends at −270 degrees in radians.
        Run("mouse 50 -50", "frames 30");
        Assert.Equal(90f, Quaternion.Angle(start, shield.localRotation), 2);
        Assert.Equal(-270f * Mathf.Deg2Rad, Part<ParticleSystem>(me, "Tail").startRotation, 3);
    }

    [Fact]
    public void AUseFirstEndsClashingBonuses()
    {
        Duel(0, -8, 10, 8);
        Use(BonusType.TripleFire);
        BonusBase triple = me.appliedBonuses[0];
        Use(BonusType.SuperSpeed);
        // DoubleFire clashes with the running TripleFire and ends it, so the fire mode becomes
        // Double.
        Use(BonusType.DoubleFire);
        Assert.False(triple);
        Assert.Equal(FireMode.Double, me.fireMode);
        // A second SuperSpeed ends the first, restoring the speed before raising it.
        Use(BonusType.SuperSpeed);
        // The new SuperSpeed ends the old one first, so the speed is raised from the base value
        // once and does not stack.
        Assert.Equal(6f, me.maxSpeed, 3);
        var running = new[] { BonusType.DoubleFire, BonusType.SuperSpeed };
        Assert.Equal(running, me.appliedBonuses.Select(b => b.type));
        // A Mine is placed rather than applied: the list of applied bonuses is unchanged, and
        // exactly one mine exists.
        Use(BonusType.Mine);
        Assert.Equal(running, me.appliedBonuses.Select(b => b.type));
        Assert.Single(All<MineFunctions>());
    }

    [Fact]
    public void RespawnGlidesThenIsInvincible1Point5Seconds()
    {
        Duel(10, -8, 10, 0);
        // The foe at (10, 0) fires down at the player at (10, -8) twice. The test then waits for
        // the player to go into respawn.
        foe.Shot(Vector2.down);
        Wait(30);
        foe.Shot(Vector2.down);
        do Wait(1); while (!me.inRespawn);
        Assert.Equal(Color.yellow, One<GridWaveEffect>().GetComponent<Renderer>().sharedMaterial.color);
        Wait(90);
        Vector3 half = At(me);
        Wait(91);
        Vector3 at = At(me);
        Assert.False(me.inRespawn);
        // Ninety frames into the glide, the ship is at the midpoint of its death point (10, -8)
        // and its respawn point `at`. So the glide moves in a straight line at constant speed.
        Near(5 + at.x / 2, -4 + at.y / 2, half);
        // Puts the foe 4 units above the player, waits two frames, fires down, then checks the
        // player's life 20 frames later.
        void ShootDown(int lifeAfter)
        {
            Put(foe, At(me).x, At(me).y + 4);
            Wait(2);
            foe.Shot(Vector2.down);
            Wait(20);
            Assert.Equal(lifeAfter, Life(me));
        }
        // Checks the player's life after each shot during the invincible window, after it, and
        // with the ball attached.
        ShootDown(20);
        Wait(70);
        ShootDown(10);
        ShootDown(0);
        Wait(200);
        Ball(At(me));
        ShootDown(10);
    }

    [Fact]
    public void BouncingFireShotsTurnOnceOffTheFaceMet()
    {
        // Up-right into the wide top wall's end: down off its bottom face, then ended by the side wall.
        Duel(20, 10, -20, -10);
        Use(BonusType.BouncingFire);
        // With the cursor level to the right, the shot meets the end of the top wall, leaves it at
        // (14.142, −14.142), which is 20 along 45 degrees, and then ends at the side wall.
        Run("mouse 50 0");
        Fire(32);
        MissileMotion shot = Shots().Single();
        Near(14.142f, -14.142f, Speed(shot));
        Wait(20);
        Assert.False(shot);
        // Up into the ball's lower right: off down-right at full speed, turned its way.
        Put(me, 0.3f, -5);
        Run("mouse -50 0");
        Fire(20);
        shot = Shots().Single();
        Vector3 v = Speed(shot);
        Assert.True(v.x > 0f && v.y < 0f);
        Assert.Equal(20f, v.magnitude, 3);
        Assert.Equal(0f, Vector3.Angle(shot.transform.up, v), 1);
        Wait(240);
        // After 240 frames the bouncingFire flag is off again.
        Assert.False(me.bouncingFire);
    }

    [Fact]
    public void RespawnPointsNotUsedYetComeFirst()
    {
        Duel(0, -8, 10, 8);
        Vector3[] attack = Points("Team1Attack");
        // The lambda ignores p and only makes five GetNextSpawn(0) calls. All five results must be
        // different Team1Attack points.
        Assert.Equal(5, attack.Select(p => MatchManager.self.GetNextSpawn(0)).Intersect(attack).Count());
    }
}
