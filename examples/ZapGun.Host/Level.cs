using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;
using ZapGun;

// The host's part, which the mod loader and the game play in a real run: the plug-in loaded once, and
// a small level under one root: the local player's camera at eye height looking down +z, the game's
// directors, a sound mixer and a gun item, which the plug-in converts on its first frame.
public sealed class Level
{
    public const float Frame = 1f / 60f;
    private static bool pluginLoaded;

    public readonly GameObject Root;
    public readonly Transform Eye;
    public readonly PlayerAvatar LocalPlayer;
    public readonly CameraShake Shake;
    public readonly CameraAim Aim;
    public readonly GameObject Gun;
    public readonly PhysGrabObject Grab;
    public readonly ItemBattery Battery;
    public readonly GameObject Wall;
    public ZapController Zap;

    // As the mod loader does: the plug-in added to a manager object, once for the whole run.
    public static void LoadPlugin()
    {
        if (pluginLoaded) return;
        pluginLoaded = true;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public Level(bool soundEffectsGroup = true, int gunViewId = 100)
    {
        Root = new GameObject("Level");
        GameObject player = Add("Player", Vector3.zero);
        player.AddComponent<PlayerController>();
        LocalPlayer = player.AddComponent<PlayerAvatar>();
        LocalPlayer.isLocal = true;

        GameObject cam = Add("Camera", new Vector3(0f, 1.6f, 0f));
        cam.AddComponent<Camera>();
        Eye = cam.transform;
        Shake = cam.AddComponent<CameraShake>();
        Aim = cam.AddComponent<CameraAim>();

        GameDirector game = Add("GameDirector", Vector3.zero).AddComponent<GameDirector>();
        game.CameraShake = Shake;
        game.PlayerList.Add(LocalPlayer);
        Add("EnemyDirector", Vector3.zero).AddComponent<EnemyDirector>();
        var mixer = new AudioMixer();
        AudioMixerGroup master = new AudioMixerGroup(mixer, "Master");
        if (soundEffectsGroup) new AudioMixerGroup(mixer, "Sound Effects");
        Add("AudioManager", Vector3.zero).AddComponent<AudioManager>().SoundMasterGroup = master;

        Gun = Add("Gun", new Vector3(0.25f, 1.35f, 0.3f));
        Grab = Gun.AddComponent<PhysGrabObject>();
        Gun.AddComponent<ItemToggle>();
        Battery = Gun.AddComponent<ItemBattery>();
        Gun.AddComponent<ItemEquippable>();
        Gun.AddComponent<PhotonView>().ViewID = gunViewId;
        Gun.AddComponent<MeshRenderer>();
        Gun.AddComponent<ItemGun>();

        // A round pillar that can be put in the way.
        Wall = Add("Wall", Vector3.zero);
        Wall.AddComponent<SphereCollider>().radius = 0.6f;
        Wall.SetActive(false);
    }

    // The game's first frames: the gun's Start, which the plug-in patches, then the zap gun's own Start.
    public ZapController Begin()
    {
        StandIn.RunFrame(Frame);
        StandIn.RunFrame(Frame);
        return Zap = Gun.GetComponent<ZapController>();
    }

    public Enemy AddEnemy(string name, EnemyType type, Vector3 at, int viewId, int health = 100)
    {
        GameObject root = Add(name, at);
        root.AddComponent<PhotonView>().ViewID = viewId;
        EnemyParent parent = root.AddComponent<EnemyParent>();
        var body = new GameObject(name + " body");
        body.transform.SetParent(root.transform, false);
        body.AddComponent<EnemyStateStunned>();
        body.AddComponent<EnemyHealth>().healthCurrent = health;
        body.AddComponent<SphereCollider>().radius = 0.5f;
        parent.Enemy = body.AddComponent<Enemy>();
        parent.Enemy.Type = type;
        EnemyDirector.instance.enemiesSpawned.Add(parent);
        return parent.Enemy;
    }

    // Another player standing at `at`, seen at head height.
    public PlayerAvatar AddPlayer(string name, Vector3 at, int viewId)
    {
        GameObject body = Add(name, at);
        body.AddComponent<PhotonView>().ViewID = viewId;
        body.AddComponent<SphereCollider>().radius = 0.4f;
        PlayerAvatar avatar = body.AddComponent<PlayerAvatar>();
        avatar.tumble = body.AddComponent<PlayerTumble>();
        var head = new GameObject(name + " head");
        head.transform.SetParent(body.transform, false);
        head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        avatar.PlayerVisionTarget = body.AddComponent<PlayerVisionTarget>();
        avatar.PlayerVisionTarget.VisionTransform = head.transform;
        GameDirector.instance.PlayerList.Add(avatar);
        return avatar;
    }

    // The local player picks the gun up or lets it go.
    public void Hold(bool held)
    {
        Grab.heldByLocalPlayer = held;
        Grab.grabbed = held;
    }

    // Runs frames at 60 per second for `seconds`, with Grab held or not.
    public void Run(float seconds, bool fire)
    {
        SemiFunc.SetHeld(InputKey.Grab, fire);
        for (int i = Mathf.FloorToInt(seconds / Frame + 0.5f); i > 0; i--)
            StandIn.RunFrame(Frame);
    }

    private GameObject Add(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Root.transform, false);
        go.transform.localPosition = at;
        return go;
    }
}
