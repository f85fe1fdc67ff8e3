// The prefabs of the match level `game2` that its scripts instantiate (ship, shot, laser, explosion, mine,
// bonus, bonus display, player tracker), as the project's prefab files would hold them, with blank art.
using UnityEngine;

public class GamePrefabs
{
    public GameObject ship, shot, laser, explosion, mine, bonus, bonusDisplay, playerTracker;

    public const int ShipLayer = 8;

    public static GamePrefabs Build()
    {
        var p = new GamePrefabs();
        p.explosion = Explosion();
        p.shot = Shot();
        p.laser = Laser();
        p.mine = Mine(p.explosion);
        p.bonus = Bonus();
        p.bonusDisplay = BonusDisplay();
        p.playerTracker = PlayerTracker();
        p.ship = Ship(p);
        return p;
    }

    // ---- small helpers shared with GameScene ----

    /// <summary>A mesh renderer (with its mesh filter) drawing the given material.</summary>
    internal static MeshRenderer Render(GameObject go, Material material)
    {
        go.AddComponent<MeshFilter>();
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = material;
        return r;
    }

    internal static Material Mat(string name, Color color)
    {
        Material m = Assets.Material(name);
        m.color = color;
        return m;
    }

    internal static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
    {
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = size;
        c.isTrigger = trigger;
        return c;
    }

    internal static SphereCollider Sphere(GameObject go, float radius, bool trigger)
    {
        SphereCollider c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>A rigidbody without gravity: the arena lies in the XY plane.</summary>
    internal static Rigidbody Body(GameObject go)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        return rb;
    }

    internal static NetworkView Net(GameObject go, Component observed)
    {
        NetworkView v = go.AddComponent<NetworkView>();
        v.observed = observed;
        return v;
    }

    internal static Light Lamp(GameObject go, Color color, float intensity)
    {
        Light l = go.AddComponent<Light>();
        l.color = color;
        l.intensity = intensity;
        return l;
    }

    internal static VectorGridForce Force(GameObject go, float scale, float radius, VectorGrid grid = null)
    {
        VectorGridForce f = go.AddComponent<VectorGridForce>();
        f.m_ForceScale = scale;
        f.m_Radius = radius;
        f.m_VectorGrid = grid;
        return f;
    }

    static AnimationCurve Curve(params float[] timeValue)
    {
        var keys = new Keyframe[timeValue.Length / 2];
        for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValue[2 * i], timeValue[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    // ---- prefabs ----

    /// <summary>A ship: ShipFunctions with its children Graphic, LaserSphere, ChargeBar, Shield, Tail and Light;
    /// ShipManager adds ShipController or ShipAI (and a PlayerTracker on Graphic) to each clone.</summary>
    static GameObject Ship(GamePrefabs p)
    {
        GameObject go = Assets.Obj("Ship");
        go.tag = "Ship";
        go.layer = ShipLayer;
        Body(go);
        Sphere(go, 0.6f, false);
        // The tail's particles: the ship's own ParticleSystem and its renderer (ShipFunctions tints both).
        go.AddComponent<ParticleSystem>().startLifetime = 0.5f;
        go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Mat("ShipTail", Color.white);
        go.AddComponent<AudioSource>().playOnAwake = false;
        Force(go, 0.1f, 1.5f);

        GameObject graphic = Assets.Obj("Graphic", go.transform);
        Render(graphic, Assets.Material("ShipGraphic"));
        GameObject sphere = Assets.Obj("LaserSphere", go.transform, new Vector3(0f, 0.8f, 0f));
        Render(sphere, Mat("LaserSphere", Color.white)).enabled = false;
        GameObject bar = Assets.Obj("ChargeBar", go.transform, new Vector3(0f, -1f, 0f));
        Material barMat = Mat("ChargeBar", Color.white);
        barMat.SetFloat("_Power", 0f);
        Render(bar, barMat);
        bar.SetActive(false);
        GameObject shield = Assets.Obj("Shield", go.transform);
        Render(shield, Mat("Shield", new Color(0.4f, 0.8f, 1f, 0.5f)));
        GameObject tail = Assets.Obj("Tail", go.transform, new Vector3(0f, -0.6f, 0f), typeof(ParticleSystem), typeof(TailUpdate));
        tail.GetComponent<ParticleSystemRenderer>().sharedMaterial = Mat("TailTrail", Color.white);
        Lamp(Assets.Obj("Light", go.transform, new Vector3(0f, 0f, -1f)), Color.white, 2f);

        go.AddComponent<global::Shield>().Set("_shield", shield.transform).Set("speed", 1f);
        go.AddComponent<ShipFunctions>()
            .Set("_chargeTime", 1f).Set("_respawnTime", 3f).Set("_invincibleTime", 1.5f)
            .Set("_firePrefab", p.shot).Set("_laserPrefab", p.laser).Set("_laserSound", Assets.Clip("LaserSound", 2f))
            .Set("_explosionPrefab", p.explosion)
            .Set("_explodeForceScale", 10f).Set("_explodeRadius", 4f)
            .Set("_blastMaterial", Mat("Blast", Color.white))
            .Set("_laserMaterial", Mat("Laser", Color.white)).Set("_laserUpMaterial", Mat("LaserUp", Color.white))
            .Set("_laserDownMaterial", Mat("LaserDown", Color.white)).Set("_explodeMaterial", Mat("Explode", Color.white))
            .Set("_respawnCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        go.AddComponent<SimpleAI2D>();
        Net(go, go.GetComponent<ShipFunctions>());
        return Assets.Prefab(go);
    }

    /// <summary>A shot: a trigger moving along its local up, tagged Missile, an obstacle for the other team's ships.</summary>
    static GameObject Shot()
    {
        GameObject go = Assets.Obj("Shot");
        go.tag = "Missile";
        Render(go, Mat("Shot", Color.white));
        Box(go, new Vector3(0.2f, 0.6f, 1f), true);
        Body(go);
        Force(go, 0.05f, 0.8f);
        go.AddComponent<MissileMotion>().Set("_speed", 20f).Set("_power", 10).Set("_isLaser", false);
        Assets.Obj("Obstacle", go.transform, null, typeof(DynamicTDGridObject2D));
        return Assets.Prefab(go);
    }

    /// <summary>The giga laser beam: Top (stopped by an enemy beam), Middle (the hitting part, tagged Missile) and Bottom.</summary>
    static GameObject Laser()
    {
        GameObject go = Assets.Obj("GigaLaser");
        go.tag = "Laser";
        Box(go, new Vector3(1f, 1f, 1f), true);
        Body(go);
        go.AddComponent<MissileMotion>().Set("_speed", GigaLaser.speed).Set("_power", 30).Set("_isLaser", true);

        GameObject top = Assets.Obj("Top", go.transform, new Vector3(0f, 0.5f, 0f));
        Render(top, Mat("LaserTop", Color.white));
        Box(top, new Vector3(1f, 0.5f, 1f), true);
        top.AddComponent<GigaLaserVisualTop>();

        GameObject middle = Assets.Obj("Middle", go.transform);
        middle.tag = "Missile";
        Render(middle, Mat("LaserMiddle", Color.white));
        Box(middle, new Vector3(1f, 1f, 1f), true);
        Force(middle, 0.5f, 1.5f);
        Assets.Obj("Obstacle", middle.transform, null, typeof(DynamicTDGridObject2D));

        GameObject bottom = Assets.Obj("Bottom", go.transform, new Vector3(0f, -0.25f, 0f));
        Render(bottom, Mat("LaserBottom", Color.white));

        go.AddComponent<GigaLaserVisual>().Set("_dynamicInterval", 0.1f);
        return Assets.Prefab(go);
    }

    /// <summary>An explosion: a flash whose light fades out and goes first, and a wave through the grid
    /// that then takes the explosion away, freeing the tinted copy of its material.</summary>
    static GameObject Explosion()
    {
        GameObject go = Assets.Obj("Explosion");
        Render(go, Mat("Explosion", Color.white));
        Force(go, 10f, 4f);
        Light light = Lamp(Assets.Obj("Light", go.transform, new Vector3(0f, 0f, -1f)), Color.white, 3.2f);
        go.AddComponent<AudioSource>().clip = Assets.Clip("ExplosionSound", 1.5f);
        go.AddComponent<GridWaveEffect>().Set("_waveMovement", Curve(0f, 0f, 0.2f, 1f, 1f, 0f)).Set("_time", 1f).Set("_diviseurDebug", 1f);
        go.AddComponent<AutoDestroyMaterial>();
        light.gameObject.AddComponent<TimedDestroy>().Set("_timeBeforeDeath", 0.8f).Set("_light", light);
        return Assets.Prefab(go);
    }

    /// <summary>A mine laid by the Mine bonus: a trigger tagged Mine that explodes under an enemy ship.</summary>
    static GameObject Mine(GameObject explosion)
    {
        GameObject go = Assets.Obj("Mine");
        go.tag = "Mine";
        Render(go, Mat("Mine", Color.white));
        Sphere(go, 0.8f, true);
        Force(go, 0.3f, 1.5f);
        // Its hum loops until the mine goes.
        AudioSource hum = go.AddComponent<AudioSource>();
        hum.clip = Assets.Clip("MineSound", 1f);
        hum.loop = true;
        go.AddComponent<MineFunctions>().Set("_explosionPrefab", explosion).Set("_distortionDelay", 0.5f);
        Assets.Obj("Obstacle", go.transform, null, typeof(DynamicTDGridObject2D));
        return Assets.Prefab(go);
    }

    /// <summary>The bonus pickup the spawners instantiate; the spawner adds one of the six bonus scripts to it.</summary>
    static GameObject Bonus()
    {
        GameObject go = Assets.Obj("Bonus");
        go.tag = "Bonus";
        Render(go, Mat("Bonus", Color.white));
        Sphere(go, 0.7f, true);
        Net(go, null);
        Lamp(Assets.Obj("Light", go.transform, new Vector3(0f, 0f, -1f)), Color.white, 2f);
        return Assets.Prefab(go);
    }

    /// <summary>A held-bonus slot under the camera: a frame, the bonus icon ("Bonus") and the player's label ("Player").</summary>
    static GameObject BonusDisplay()
    {
        GameObject go = Assets.Obj("BonusDisplay");
        Render(go, Mat("BonusFrame", Color.white));
        Render(Assets.Obj("Bonus", go.transform, new Vector3(0f, 0f, -0.01f)), Mat("BonusIcon", Color.white));
        Assets.Text("Player", go.transform, new Vector3(0f, 0.7f, 0f), "", Color.white, 0.3f, TextAlign.Center);
        return Assets.Prefab(go);
    }

    /// <summary>The arrow shown on the screen's border while a player's ship is off screen; "Glow" takes its colour.
    /// It starts hidden: the ship's renderer shows it when it becomes invisible.</summary>
    static GameObject PlayerTracker()
    {
        GameObject go = Assets.Obj("PlayerTracker");
        go.AddComponent<GUITexture>();
        Assets.Obj("Glow", go.transform, null, typeof(GUITexture));
        go.SetActive(false);
        return Assets.Prefab(go);
    }
}
