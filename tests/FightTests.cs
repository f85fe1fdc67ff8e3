using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>Shots, hits, respawn, bonuses, the spectator camera and the effect scripts in game2.</summary>
public class FightTests : GameTest
{
    ShipFunctions me, foe;

    /// <summary>game2 with the keyboard player (team 0, ship 0) and a computer ship (team 1, ship 1) as the
    /// local lobby leaves MatchInfo; the computer is held still, both stand where given, the player aims up.</summary>
    void Duel(float x, float y, float foeX, float foeY)
    {
        Load("splash");
        One<MatchInfo>().players = new[]
        {
            new PlayerInfo { isPlayer = true, control = PlayerControl.Keyboard },
            new PlayerInfo { ship = 1, unlockedIndex = 1, teamId = 1 },
        };
        Run("level game2", "frames 2");
        me = MatchManager.self.ships[0][0].GetComponent<ShipFunctions>();
        foe = MatchManager.self.ships[1][0].GetComponent<ShipFunctions>();
        foe.GetComponent<ShipAI>().enabled = false;
        me.transform.position = new Vector3(x, y);
        foe.transform.position = new Vector3(foeX, foeY);
        Run("mouse 0 50", "frames 1");
    }

    /// <summary>The ship picks up a bonus of that type from the first spawner, whose draw is seeded and whose 15 s are up.</summary>
    BonusBase Take(ShipFunctions ship, BonusType type)
    {
        int seed = 0;
        do Random.seed = ++seed; while (Random.Range(0, 6) != (int)type);
        Random.seed = seed;
        Find("BonusSpawners/BonusSpawner1").GetComponent<BonusSpawner>().Set("_timer", 15f);
        Run("frames 1");
        BonusBase bonus = All<BonusBase>().Last();
        Vector3 at = ship.transform.position;
        ship.transform.position = bonus.transform.position;
        Run("frames 1");
        ship.transform.position = at;
        return bonus;
    }

    void Fire() { Run("mousebutton 0 down", "frames 1", "mousebutton 0 up"); }
    void Use() { Run("mousebutton 1 down", "frames 1", "mousebutton 1 up"); }
    static T One<T>() where T : Object { return Object.FindObjectOfType<T>(); }
    static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
    static MissileMotion[] Shots() { return All<MissileMotion>().Where(m => !m.isLaser).ToArray(); }
    static float[] Angles() { return Shots().Select(s => Mathf.Round(s.transform.eulerAngles.z)).ToArray(); }
    static Vector3 Speed(Component c) { return c.GetComponent<Rigidbody>().velocity; }
    static int Life(ShipFunctions s) { return (int)typeof(ShipFunctions).GetField("_life", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s); }
    static Vector3[] Points(string name) { return Enumerable.Range(1, 5).Select(i => Find("SpawnPoints/" + name + i).transform.position).ToArray(); }
    static void Ball(Vector3 at) { Find("Ball").transform.position = at; }
    static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual); }

    [Fact]
    public void ShotsFlyStraightUntilAnEnemyShipOrAWall()
    {
        Duel(10, -10, 10, 0);
        Fire();
        MissileMotion shot = Shots().Single();
        Vector3 from = shot.transform.position;
        Run("frames 6");
        Assert.Equal(0, shot.idTeam);
        Near(from + new Vector3(0f, 2f), shot.transform.position);
        Run("frames 30");
        Assert.False(shot);
        Assert.Equal(24 - 8, Life(foe));

        Run("mouse 50 -50");
        Fire();
        shot = Shots().Single();
        Run("frames 50");
        Near(new Vector3(20f, 0f), Speed(shot));
        Run("frames 15");
        Assert.False(shot);
    }

    [Fact]
    public void AShipShotDownExplodesLosesBallAndBonusesAndJumpsToASpawnPoint()
    {
        Duel(10, -6, 10, 0);
        int died = 0, back = 0;
        foe.onDeath += s => died++;
        foe.onRespawn += s => back++;
        Take(foe, BonusType.SuperSpeed);
        foe.UseBonus();
        Take(foe, BonusType.DoubleFire);
        Ball(foe.transform.position);
        Run("frames 2");
        Assert.True(foe.haveBall);
        Renderer shield = foe.transform.FindChild("Shield").GetComponent<Renderer>();
        Fire();
        Run("frames 20");
        Assert.Equal(16, Life(foe));
        Assert.Equal(0.743f, shield.sharedMaterial.color.r, 3);
        Assert.Equal(0.343f, shield.sharedMaterial.color.g, 3);
        Fire();
        Run("frames 20");
        Assert.False(shield.enabled);
        Fire();
        Run("frames 20");

        Assert.Equal(1, died);
        GameObject boom = One<GridWaveEffect>().gameObject;
        Assert.Equal(Color.blue, boom.GetComponentInChildren<Light>().color);
        Assert.Equal(Color.blue, boom.GetComponent<VectorGridForce>().m_Color);
        Assert.Equal(4f, boom.GetComponent<VectorGridForce>().m_Radius);
        Assert.False(foe.transform.FindChild("Graphic").GetComponent<Renderer>().enabled);
        Assert.False(foe.GetComponent<Collider>().enabled);
        Assert.False(foe.haveBall || MatchManager.self.ball.GetComponent<BallBehaviour>().isTaken);
        Assert.Null(foe.currentBonus);
        Assert.Empty(foe.appliedBonuses);
        Assert.Equal(4.4f, foe.maxSpeed, 3);
        Assert.Contains(foe.transform.position, Points("Team2Attack"));
        Run("frames 180");
        Assert.Equal(1, back);
        Assert.Equal(24, Life(foe));
        Assert.True(shield.enabled && foe.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void SpawnersOfferATurningBonusFifteenSecondsAfterTheLastPickup()
    {
        Duel(0, -8, 10, 8);
        Run("frames 880");
        Assert.Empty(All<BonusBase>());
        Run("frames 30");
        BonusBase[] offered = All<BonusBase>();
        Assert.Equal(All<BonusSpawner>().Select(s => s.transform.position), offered.Select(b => b.transform.position));
        Assert.Equal(15f * Time.time % 360f, offered[0].transform.eulerAngles.z, 1);

        me.transform.position = offered[0].transform.position;
        Run("frames 1");
        Assert.Same(offered[0], me.currentBonus);
        Assert.False(offered[0].GetComponent<Renderer>().enabled);
        Assert.Contains("play Bonus" + offered[0].type + "Sound on MatchManager", AudioSource.played);
        me.transform.position = offered[1].transform.position;
        Run("frames 2");
        Assert.False(offered[1]);
        offered[2].Set("_instantEffect", true);
        me.transform.position = offered[2].transform.position;
        Run("frames 2");
        Assert.False(offered[2]);
        Assert.Same(offered[0], me.currentBonus);

        me.transform.position = new Vector3(0f, -8f);
        Run("frames 880");
        Assert.Equal(2, All<BonusBase>().Length);
        Run("frames 30");
        Assert.Equal(5, All<BonusBase>().Length);
    }

    [Fact]
    public void DoubleFireShootsTwoShotsSevenDegreesOffTheAimForFiveSeconds()
    {
        Duel(10, -8, 0, 8);
        Take(me, BonusType.DoubleFire);
        Use();
        Fire();
        Assert.Equal(new[] { 7f, 353f }, Angles());
        Run("frames 300");
        Assert.Equal(FireMode.Simple, me.fireMode);
        Assert.Empty(me.appliedBonuses);
    }

    [Fact]
    public void TripleFireShootsAlongTheAimAndFifteenDegreesEachSide()
    {
        Duel(10, -8, 0, 8);
        Take(me, BonusType.TripleFire);
        Use();
        Fire();
        Assert.Equal(new[] { 0f, 15f, 345f }, Angles());
        Run("frames 300");
        Assert.Equal(FireMode.Simple, me.fireMode);
    }

    [Fact]
    public void BouncingFireShotsComeBackOffTheWall()
    {
        Duel(25, -10, 0, 8);
        Take(me, BonusType.BouncingFire);
        Use();
        Run("mouse 50 -50");
        Fire();
        MissileMotion shot = Shots().Single();
        Run("frames 20");
        Near(new Vector3(-20f, 0f), Speed(shot));
        Run("frames 300");
        Assert.False(me.bouncingFire);
    }

    [Fact]
    public void SuperSpeedRaisesTopSpeedAndTailThenRestoresThem()
    {
        Duel(0, -8, 10, 8);
        Take(me, BonusType.SuperSpeed);
        Use();
        Assert.Equal(1f, me.tailParticles.startLifetime, 3);
        Run("hold RightArrow", "frames 70");
        Assert.Equal(6f, Speed(me).x, 3);
        Run("release RightArrow", "frames 240");
        Assert.Equal(4f, me.maxSpeed, 3);
        Assert.Equal(0.5f, me.tailParticles.startLifetime, 3);
    }

    [Fact]
    public void AMineDestroysTheEnemyOnItThenItsSoundBendsDownAndUpBeforeItGoes()
    {
        Duel(-5, -8, 5, -8);
        Take(me, BonusType.Mine);
        Use();
        MineFunctions mine = One<MineFunctions>();
        Assert.Equal(me.transform.position, mine.transform.position);
        Assert.Equal(Color.yellow, mine.color);
        Assert.Empty(me.appliedBonuses);
        Ball(foe.transform.position);
        Run("frames 2");
        foe.transform.position = mine.transform.position;
        Run("frames 1");
        Assert.True(foe.inRespawn);
        Assert.False(foe.haveBall);
        Assert.False(mine.GetComponent<Collider>().enabled);
        // The mine's own explosion, apart from the ship's: in the mine's colour, on a tinted material copy.
        GridWaveEffect boom = All<GridWaveEffect>().Single(w => w.GetComponent<VectorGridForce>().m_Color == Color.yellow);
        Material tinted = boom.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(Color.yellow, tinted.color);

        AudioSource hum = mine.GetComponent<AudioSource>();
        Run("frames 29");
        Assert.True(hum.isPlaying);
        Assert.InRange(hum.pitch, -0.01f, 0.1f);
        Run("frames 16");
        Assert.InRange(hum.pitch, 0.4f, 0.6f);
        Run("frames 20");
        Assert.False(mine);
        Assert.False(tinted);
    }

    [Fact]
    public void GigaLaserShiversThenHoldsTheShipWhileItsBeamGrowsThenTravelsOff()
    {
        Duel(10, -10, 4, 0);
        Take(me, BonusType.GigaLaser);
        Use();
        Transform graphic = me.transform.FindChild("Graphic");
        Run("frames 45");
        Assert.NotEqual(Vector3.zero, graphic.localPosition);
        Assert.InRange(me.transform.FindChild("LaserSphere").localScale.x, 5.5f, 6.5f);
        Run("frames 50");
        GigaLaserVisual beam = One<GigaLaserVisual>();
        Assert.Same(me.transform, beam.transform.parent);
        Assert.Equal(Vector3.zero, graphic.localPosition);
        Run("hold UpArrow", "mousebutton 0 down", "frames 10", "release UpArrow", "mousebutton 0 up");
        Assert.Equal(-10f, me.transform.position.y);
        Assert.Empty(Shots());

        // A shot into the beam's side goes; a ship in the beam is hit while the beam goes on.
        foe.Shot(Vector2.right);
        Run("frames 20");
        Assert.Empty(Shots());
        Transform top = beam.transform.FindChild("Top");
        float reach = top.position.y;
        foe.transform.position = new Vector3(10f, 0f);
        Run("frames 2");
        Assert.True(foe.inRespawn);
        Assert.True(top.position.y > reach);

        Run("frames 100");
        Assert.Null(beam.transform.parent);
        Near(new Vector3(0f, 20f), Speed(beam));
        Run("hold UpArrow", "frames 10");
        Assert.True(me.transform.position.y > -10f);
        Run("frames 50");
        Assert.False(beam);
    }

    [Fact]
    public void AnEnemyBeamStopsABeamsGrowthWhileItsTopTouchesIt()
    {
        Duel(10, -8, 7.9f, 2);
        Take(foe, BonusType.GigaLaser);
        Take(me, BonusType.GigaLaser);
        foe.Rotate(Vector2.right);
        foe.UseBonus();
        Run("frames 60");
        Use();
        Run("frames 120");
        GigaLaserVisual mine = me.GetComponentInChildren<GigaLaserVisual>();
        Transform top = mine.transform.FindChild("Top");
        float y = top.position.y;
        Assert.False(mine.moving);
        Assert.InRange(y, 1f, 1.5f);
        Run("frames 20");
        Assert.Equal(y, top.position.y);
        Run("frames 20");
        Assert.True(mine.moving);
        Assert.True(top.position.y > y + 1f);
    }

    [Fact]
    public void SpectatorCameraFliesFollowsStepsThroughTargetsAndZooms()
    {
        Load("splash");
        MatchInfo info = One<MatchInfo>();
        info.isSpectator = info.networkMatch = true;
        Run("level game2", "frames 2");
        Transform cam = Find("Main Camera").transform;
        CameraFollow follow = cam.GetComponent<CameraFollow>();
        Assert.Null(Find("VectorGrid").transform.parent);
        Assert.True(Find("Main Camera/HUD/Spectator Instructions").activeSelf);
        Run("hold RightArrow", "frames 30", "release RightArrow");
        Assert.True(cam.position.x > 3f);
        Run("key F", "frames 1");
        Assert.Same(MatchManager.self.ball.transform, follow.target);
        Run("key RightArrow", "frames 1");
        Assert.Same(MatchManager.self.ships[0][0].transform, follow.target);
        Run("key LeftArrow", "frames 1", "key LeftArrow", "frames 1");
        Assert.Same(MatchManager.self.ships[1][4].transform, follow.target);
        Vector3 from = cam.position;
        Run("frames 1");
        Vector3 goal = follow.target.position;
        Near(Vector3.Lerp(from, new Vector3(goal.x, goal.y, -20f), Time.deltaTime * 2.5f), cam.position);
        Run("key F", "frames 1", "key H", "frames 1", "key I", "frames 1", "wheel 1", "frames 2");
        Assert.Null(follow.target);
        Assert.False(cam.FindChild("HUD").gameObject.activeSelf);
        Assert.Equal(-20f + 100f / 60f, cam.position.z, 3);
    }

    [Fact]
    public void AnExplosionsLightFadesAndGoesWhileItsGridWaveSwellsThenItGoes()
    {
        Duel(10, -4, 10, 0);
        Run("mousebutton 0 down");
        do Run("frames 1"); while (!One<GridWaveEffect>());
        Run("mousebutton 0 up", "frames 13");
        GridWaveEffect wave = One<GridWaveEffect>();
        Light flash = wave.GetComponentInChildren<Light>();
        VectorGridForce force = wave.GetComponent<VectorGridForce>();
        Assert.Equal(10f, force.m_ForceScale, 3);
        Assert.Equal(4f * (0.8f - 13f / 60f), flash.intensity, 3);
        Run("frames 24");
        Assert.InRange(force.m_ForceScale, 4f, 6f);
        Run("frames 12");
        Assert.False(flash);
        Assert.True(wave);
        Run("frames 15");
        Assert.False(wave);
    }

    [Fact]
    public void TheShieldTurnsAndTheTailFollowsTheShipsTurn()
    {
        Duel(0, -8, 10, 8);
        Transform shield = me.transform.FindChild("Shield");
        Quaternion start = shield.localRotation;
        Run("frames 30");
        Assert.Equal(90f, Quaternion.Angle(start, shield.localRotation), 2);
        Run("mouse 50 -50", "frames 2");
        Assert.Equal(-270f * Mathf.Deg2Rad, me.transform.FindChild("Tail").GetComponent<ParticleSystem>().startRotation, 3);
    }

    [Fact]
    public void AUseFirstEndsTheRunningBonusesTheMatrixSaysClashWithIt()
    {
        Duel(0, -8, 10, 8);
        Take(me, BonusType.TripleFire);
        Use();
        BonusBase triple = me.appliedBonuses[0];
        Take(me, BonusType.SuperSpeed);
        Use();
        Take(me, BonusType.DoubleFire);
        Use();
        Assert.False(triple);
        Assert.Equal(FireMode.Double, me.fireMode);
        Assert.Equal(6f, me.maxSpeed, 3);
        // A second SuperSpeed ends the first, which restores the speed before it is raised again.
        Take(me, BonusType.SuperSpeed);
        Use();
        Assert.Equal(6f, me.maxSpeed, 3);
        var running = new[] { BonusType.DoubleFire, BonusType.SuperSpeed };
        Assert.Equal(running, me.appliedBonuses.Select(b => b.type));
        Take(me, BonusType.Mine);
        Use();
        Assert.Equal(running, me.appliedBonuses.Select(b => b.type));
        Assert.Single(All<MineFunctions>());
    }

    [Fact]
    public void ARespawnedPlayerGlidesBackAndIsInvincibleForASecondAndAHalfOrTillItTakesTheBall()
    {
        Duel(10, -8, 10, 0);
        foe.Shot(Vector2.down);
        Run("frames 30");
        foe.Shot(Vector2.down);
        do Run("frames 1"); while (!me.inRespawn);
        Assert.Equal(Color.yellow, One<GridWaveEffect>().GetComponent<Renderer>().sharedMaterial.color);
        Run("frames 90");
        Vector3 half = me.transform.position;
        Run("frames 91");
        Assert.False(me.inRespawn);
        Near((new Vector3(10f, -8f) + me.transform.position) / 2f, half);

        foe.transform.position = me.transform.position + Vector3.up * 4f;
        foe.Shot(Vector2.down);
        Run("frames 90");
        Assert.Equal(20, Life(me));
        foe.Shot(Vector2.down);
        Run("frames 20");
        Assert.Equal(10, Life(me));

        foe.Shot(Vector2.down);
        Run("frames 200");
        Ball(me.transform.position);
        foe.transform.position = me.transform.position + Vector3.up * 4f;
        Run("frames 2");
        Assert.True(me.haveBall);
        foe.Shot(Vector2.down);
        Run("frames 20");
        Assert.Equal(10, Life(me));
    }

    [Fact]
    public void ABouncingShotTurnsBackOnceOffTheFaceOfTheBoxOrSphereItMeets()
    {
        // Up and right into the wide top wall near its end: its bottom face sends the shot down; the side wall then ends it.
        Duel(20, 10, -20, -10);
        me.bouncingFire = true;
        Run("mouse 50 0");
        Fire();
        MissileMotion shot = Shots().Single();
        Run("frames 32");
        Near(new Vector3(14.142f, -14.142f), Speed(shot));
        Run("frames 20");
        Assert.False(shot);

        // Up into the ball's lower right: off to the lower right at full speed, turned along its way.
        me.transform.position = new Vector3(0.3f, -5f);
        Run("mouse -50 0");
        Fire();
        shot = Shots().Single();
        Run("frames 20");
        Vector3 v = Speed(shot);
        Assert.True(v.x > 0f && v.y < 0f);
        Assert.Equal(20f, v.magnitude, 3);
        Assert.Equal(0f, Vector3.Angle(shot.transform.up, v), 1);
    }

    [Fact]
    public void RespawnPointsFollowTheBallAndComeUnusedFirst()
    {
        Duel(0, -8, 10, 8);
        MatchManager match = MatchManager.self;
        Vector3[] attack = Points("Team1Attack");
        Assert.Equal(attack.OrderBy(p => p.x + 100f * p.y), Enumerable.Range(0, 5).Select(i => match.GetNextSpawn(0)).OrderBy(p => p.x + 100f * p.y));
        Assert.Contains(match.GetNextSpawn(0), attack);
        Ball(new Vector3(-25f, 0f));
        Assert.Contains(match.GetNextSpawn(0), Points("Team1Defense"));
        Assert.Contains(match.GetNextSpawn(1), Points("Team2Attack"));
        Ball(foe.transform.position);
        Run("frames 2");
        Assert.Contains(match.GetNextSpawn(0), Points("Team1Defense"));
        Assert.Contains(match.GetNextSpawn(1), Points("Team2Attack"));
    }
}
