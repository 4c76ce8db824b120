// Stand-in for the game's own classes, which can't be had here: plain components holding the fields
// and calls the plug-in uses, with the non-public fields under the game's names and types. Each keeps
// what was done to it (health taken, stun, freeze, tumble, shake, aim) so that a run can show it; the
// game's own behaviour (grabbing, enemy AI, rendering) is not rebuilt, and the host sets those fields.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    internal float InputDisableTimer;

    private void Awake() { instance = this; }
}

public class PhysGrabObject : MonoBehaviour
{
    internal bool heldByLocalPlayer;
    public bool grabbed;
}

public class ItemToggle : MonoBehaviour
{
    internal bool disabled;
}

public class ItemEquippable : MonoBehaviour
{
    internal bool isEquipped;
}

public class ItemBattery : MonoBehaviour
{
    public float batteryLife = 100f;
}

public class ItemGun : MonoBehaviour
{
    // The game's gun sets itself up here; the plug-in patches it.
    private void Start()
    {
    }
}

public class PlayerAvatar : MonoBehaviour
{
    internal bool isLocal;
    internal bool isDisabled;
    internal PlayerTumble tumble;
    public PlayerVisionTarget PlayerVisionTarget;
}

public class PlayerVisionTarget : MonoBehaviour
{
    public Transform VisionTransform;
}

public class PlayerTumble : MonoBehaviour
{
    public bool isTumbling;
    public float overrideTime;

    public void TumbleRequest(bool isTumbling, bool playerInput) { this.isTumbling = isTumbling; }
    public void TumbleOverrideTime(float time) { overrideTime = time; }
}

// Ordered by weight.
public enum EnemyType { VeryLight, Light, Medium, Heavy, VeryHeavy }

public class Enemy : MonoBehaviour
{
    public Transform CenterTransform;
    public EnemyType Type;
    internal EnemyStateStunned StateStunned;
    internal bool HasStateStunned;
    internal EnemyHealth Health;
    internal bool HasHealth;
    public float freezeTime;

    // The stun and health states are added to the enemy's object before the enemy itself.
    private void Awake()
    {
        StateStunned = GetComponent<EnemyStateStunned>();
        HasStateStunned = StateStunned;
        Health = GetComponent<EnemyHealth>();
        HasHealth = Health;
        CenterTransform = transform;
    }

    public void Freeze(float time) { freezeTime = time; }
}

public class EnemyStateStunned : MonoBehaviour
{
    public float stunTime;

    public void Set(float time) { stunTime = time; }
}

public class EnemyHealth : MonoBehaviour
{
    public int healthCurrent = 100;

    // At no health the enemy dies and its object goes inactive.
    public void Hurt(int damage, Vector3 hurtDirection)
    {
        healthCurrent -= damage;
        if (healthCurrent <= 0) gameObject.SetActive(false);
    }
}

public class EnemyParent : MonoBehaviour
{
    internal Enemy Enemy;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();

    private void Awake() { instance = this; }
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public CameraShake CameraShake;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    private void Awake() { instance = this; }
}

// Keeps the strongest shake asked for in the current frame.
public class CameraShake : MonoBehaviour
{
    private float peak;
    private int frame;

    public float strength { get { return frame == Time.frameCount ? peak : 0f; } }

    public void Shake(float strength, float time)
    {
        peak = Mathf.Max(this.strength, strength);
        frame = Time.frameCount;
    }

    // Full strength within distanceMin of the camera, none past distanceMax.
    public void ShakeDistance(float strength, float distanceMin, float distanceMax, Vector3 position, float time)
    {
        float d = Vector3.Distance(transform.position, position);
        Shake(strength * Mathf.Clamp01((distanceMax - d) / (distanceMax - distanceMin)), time);
    }
}

public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;
    public float aimX, aimY;

    private void Awake() { Instance = this; }

    public void AdditiveAimX(float x) { aimX += x; }
    public void AdditiveAimY(float y) { aimY += y; }
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    public AudioMixerGroup SoundMasterGroup;

    private void Awake() { instance = this; }
}

public enum InputKey { Grab }

public static class SemiFunc
{
    private static readonly HashSet<InputKey> held = new HashSet<InputKey>();
    private static readonly Dictionary<InputKey, int> pressFrame = new Dictionary<InputKey, int>();

    public static bool IsMultiplayer() { return PhotonNetwork.InRoom; }
    public static bool IsMasterClientOrSingleplayer() { return !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient; }
    public static bool InputHold(InputKey key) { return held.Contains(key); }

    // True only on the frame the key went down.
    public static bool InputDown(InputKey key)
    {
        return held.Contains(key) && pressFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    // Stand-in only: the host presses or releases a key before the next frame.
    public static void SetHeld(InputKey key, bool down)
    {
        if (down && held.Add(key)) pressFrame[key] = Time.frameCount + 1;
        if (!down) held.Remove(key);
    }
}
