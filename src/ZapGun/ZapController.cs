/*
 * Runs a handheld zap item: holding grab scans for a fixed time, then locks onto the enemy or
 * other player closest to the view centre that is in range and in sight, and streams a beam until
 * release, target loss, battery drain or an overheat break. The holding client owns the start and
 * stop decisions, applies them locally and mirrors them to other clients by Photon RPC, so
 * zapping, target and owner match on every client. The master client alone drains the battery and
 * applies stun, damage or tumbling on a 0.25 s tick. Each frame Update counts down the timers,
 * then runs holder logic, host logic, beam drawing and overheat glow, in that order.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

namespace ZapGun
{
    public class ZapController : MonoBehaviour
    {
        /// <summary>
        /// Reflected accessors to non-public game fields, looked up by name once per type; each
        /// returns a reference, so it can write as well as read, as Start does with ToggleDisabled.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerController, float> InputDisableTimer
            = AccessTools.FieldRefAccess<PlayerController, float>("InputDisableTimer");
        private static readonly AccessTools.FieldRef<PhysGrabObject, bool> HeldByLocalPlayer
            = AccessTools.FieldRefAccess<PhysGrabObject, bool>("heldByLocalPlayer");
        private static readonly AccessTools.FieldRef<ItemToggle, bool> ToggleDisabled
            = AccessTools.FieldRefAccess<ItemToggle, bool>("disabled");
        private static readonly AccessTools.FieldRef<ItemEquippable, bool> IsEquipped
            = AccessTools.FieldRefAccess<ItemEquippable, bool>("isEquipped");
        private static readonly AccessTools.FieldRef<PlayerAvatar, bool> PlayerIsLocal
            = AccessTools.FieldRefAccess<PlayerAvatar, bool>("isLocal");
        private static readonly AccessTools.FieldRef<PlayerAvatar, bool> PlayerIsDisabled
            = AccessTools.FieldRefAccess<PlayerAvatar, bool>("isDisabled");
        private static readonly AccessTools.FieldRef<PlayerAvatar, PlayerTumble> PlayerTumbleRef
            = AccessTools.FieldRefAccess<PlayerAvatar, PlayerTumble>("tumble");
        private static readonly AccessTools.FieldRef<Enemy, EnemyStateStunned> EnemyStunned
            = AccessTools.FieldRefAccess<Enemy, EnemyStateStunned>("StateStunned");
        private static readonly AccessTools.FieldRef<Enemy, bool> EnemyHasStunned
            = AccessTools.FieldRefAccess<Enemy, bool>("HasStateStunned");
        private static readonly AccessTools.FieldRef<Enemy, EnemyHealth> EnemyHealthRef
            = AccessTools.FieldRefAccess<Enemy, EnemyHealth>("Health");
        private static readonly AccessTools.FieldRef<Enemy, bool> EnemyHasHealth
            = AccessTools.FieldRefAccess<Enemy, bool>("HasHealth");
        private static readonly AccessTools.FieldRef<EnemyParent, Enemy> ParentEnemy
            = AccessTools.FieldRefAccess<EnemyParent, Enemy>("Enemy");

        /// <summary>
        /// SetPosition is called for indices 0 to 17 each frame, so the beam's position count must
        /// be at least this, and the jitter array is sized to match.
        /// </summary>
        public const int BeamPoints = 18;

        public Transform muzzle;
        public LineRenderer beam;
        public GameObject impact;
        public AudioSource buzz;
        public AudioSource sfx;
        public MeshRenderer bodyRenderer;

        private PhotonView photonView;
        private PhysGrabObject physGrabObject;
        private ItemToggle itemToggle;
        private ItemBattery battery;
        private ItemEquippable equippable;
        private MaterialPropertyBlock mpb;

        // Shared visual state, driven identically on everyone via RPC.
        private bool zapping;
        /// <summary>
        /// At most one of targetEnemy and targetPlayer is set, because FindTarget and the start RPC
        /// each choose only one. ownerActor is the Photon actor number of the client that started
        /// the zap, or 0 in singleplayer.
        /// </summary>
        private Enemy targetEnemy;
        private PlayerAvatar targetPlayer;
        private int ownerActor;

        /// <summary>
        /// Seconds left of the lockout that follows an overheated stop; it blocks scanning while
        /// positive and drives the body glow.
        /// </summary>
        private float overheat;

        // Purely local feel.
        private bool scanning;
        private float scanTime;
        private float cooldown;
        private float losLostTime;
        /// <summary>
        /// Time since the zap began, used only to ramp the wobble up over its first half second.
        /// </summary>
        private float zapTime;
        /// <summary>
        /// Random per-instance offsets into Perlin noise, so two guns wobble differently.
        /// </summary>
        private float seedX;
        private float seedY;
        private readonly Vector3[] jitter = new Vector3[BeamPoints];
        private float jitterTimer;
        private float sparkTimer;
        /// <summary>
        /// Shared by all instances and built once, by the first Awake to run.
        /// </summary>
        private static AudioClip scanClip;
        private static AudioClip hissClip;
        private static AudioClip snapClip;
        private static AudioClip dudClip;

        /// <summary>
        /// Fractional damage kept between ticks. With DamagePerSecond 10 each tick adds 2.5: the
        /// first tick hurts for 2 and keeps 0.5, the second reaches 3.0 and hurts for 3.
        /// </summary>
        private float damageCarry;
        /// <summary>
        /// Counts down to the next 0.25 s host tick; StartLocal sets it to 0 so the first tick
        /// lands on the first host frame.
        /// </summary>
        private float hostTick;

        private void Awake()
        {
            photonView = GetComponent<PhotonView>();
            physGrabObject = GetComponent<PhysGrabObject>();
            itemToggle = GetComponent<ItemToggle>();
            battery = GetComponent<ItemBattery>();
            equippable = GetComponent<ItemEquippable>();
            mpb = new MaterialPropertyBlock();
            seedX = Random.value * 100f;
            // The extra 50 keeps the Y seed apart from the X seed's range, so the two axes sample
            // different noise.
            seedY = Random.value * 100f + 50f;

            if (!scanClip)
            {
                // The scan clip's length comes from ScanSeconds when the clips are first built;
                // later instances reuse that clip.
                scanClip = ZapConvert.ScanSound(Plugin.ScanSeconds.Value);
                hissClip = ZapConvert.HissSound();
                snapClip = ZapConvert.SnapSound();
                dudClip = ZapConvert.DudSound();
            }
        }

        private void Start()
        {
            // Every left press must reach our handler.
            if (itemToggle)
                ToggleDisabled.Invoke(itemToggle) = true;

            if (AudioManager.instance && AudioManager.instance.SoundMasterGroup)
            {
                AudioMixerGroup[] groups = AudioManager.instance.SoundMasterGroup.audioMixer.FindMatchingGroups("Sound Effects");
                // Uses the first mixer group named "Sound Effects" if found, otherwise the master
                // group, so both sources follow the game's volume settings.
                AudioMixerGroup target = groups.Length > 0 ? groups[0] : AudioManager.instance.SoundMasterGroup;
                if (buzz) buzz.outputAudioMixerGroup = target;
                if (sfx) sfx.outputAudioMixerGroup = target;
            }
        }

        /// <summary>
        /// Clears the scan and hides the beam, but leaves zapping and the target as they are.
        /// </summary>
        private void OnDisable()
        {
            scanning = false;
            SetVisuals(false);
        }

        private void Update()
        {
            // The timers can dip just below zero; every check only tests for greater than zero.
            if (overheat > 0f) overheat -= Time.deltaTime;
            if (cooldown > 0f) cooldown -= Time.deltaTime;

            HolderLogic();
            HostLogic();
            DrawBeam();
            DrawOverheat();
        }

        private bool LocallyHeld
        {
            // True only while the local player grabs the item and it is not equipped.
            get { return physGrabObject && HeldByLocalPlayer(physGrabObject) && (!equippable || !IsEquipped(equippable)); }
        }

        private bool HasBattery
        {
            // A gun with no battery component counts as always charged.
            get { return !battery || battery.batteryLife > 0.01f; }
        }

        private bool IAmOwner
        {
            // Always true in singleplayer; in multiplayer only the client whose actor number
            // started the beam.
            get { return !SemiFunc.IsMultiplayer() || (PhotonNetwork.LocalPlayer != null && PhotonNetwork.LocalPlayer.ActorNumber == ownerActor); }
        }

        private void HolderLogic()
        {
            // Fire counts as held only when the local player holds the item, the player controller
            // exists, its input-disable timer has run out and grab is held.
            bool holdingFire = LocallyHeld
                               && PlayerController.instance
                               && InputDisableTimer(PlayerController.instance) <= 0f
                               && SemiFunc.InputHold(InputKey.Grab);

            if (zapping)
            {
                if (!IAmOwner)
                    return;                       // only the owner drives its own beam; everyone else just renders

                // Releasing the trigger stops without overheating and adds a 0.4 s cooldown before
                // the next scan.
                if (!holdingFire)
                {
                    SendStop(false);
                    cooldown = 0.4f;
                    return;
                }
                if (!HasBattery)
                {
                    SendStop(false);
                    return;
                }
                // Losing the target is the only case that stops with overheat, which starts the
                // lockout on every client.
                if (!TargetStillValid())
                {
                    SendStop(true);
                    return;
                }
                Wobble();
                Shake(true);
                return;
            }

            // Idle path: any running scan is cancelled, and the dud sound plays only on the frame
            // grab is first pressed, not every frame it is held.
            if (!holdingFire || overheat > 0f || cooldown > 0f)
            {
                if (scanning) StopScan();
                if (holdingFire && overheat > 0f && SemiFunc.InputDown(InputKey.Grab))
                    Fizz();
                return;
            }
            if (!HasBattery)
            {
                if (SemiFunc.InputDown(InputKey.Grab))
                    Fizz();
                return;
            }

            // The first frame of a scan resets the scan timer and plays the scan clip once.
            if (!scanning)
            {
                scanning = true;
                scanTime = 0f;
                if (sfx && scanClip)
                {
                    sfx.pitch = 1f;
                    sfx.PlayOneShot(scanClip, 0.7f);
                }
            }

            scanTime += Time.deltaTime;
            if (GameDirector.instance && GameDirector.instance.CameraShake)
                GameDirector.instance.CameraShake.Shake(0.4f, 0.1f);

            // The scan must last ScanSeconds of continuous holding; letting go resets it through
            // StopScan.
            if (scanTime < Plugin.ScanSeconds.Value)
                return;

            // Only one target search is made when the scan completes; failure costs a 0.6 s
            // cooldown.
            StopScan();
            if (FindTarget(out Enemy enemy, out PlayerAvatar player))
                SendStart(enemy, player);
            else
            {
                Fizz();
                cooldown = 0.6f;
            }
        }

        private void StopScan()
        {
            scanning = false;
            if (sfx && sfx.isPlaying) sfx.Stop();
        }

        /// <summary>
        /// bestAngle starts at LockAngle and shrinks with each accepted candidate, so the target
        /// closest to the view centre wins. Players are tested after enemies and replace an enemy
        /// only at a strictly smaller angle; the local player and disabled players are skipped.
        /// </summary>
        private bool FindTarget(out Enemy bestEnemy, out PlayerAvatar bestPlayer)
        {
            bestEnemy = null;
            bestPlayer = null;

            Camera cam = Camera.main;
            if (!cam) return false;
            Vector3 eye = cam.transform.position;
            Vector3 fwd = cam.transform.forward;

            float bestAngle = Plugin.LockAngle.Value;

            if (EnemyDirector.instance && EnemyDirector.instance.enemiesSpawned != null)
            {
                foreach (EnemyParent parent in EnemyDirector.instance.enemiesSpawned)
                {
                    if (!parent) continue;
                    Enemy enemy = ParentEnemy(parent);
                    if (!enemy || !enemy.isActiveAndEnabled || !enemy.CenterTransform) continue;
                    if (Consider(eye, fwd, enemy.CenterTransform.position, parent.transform, ref bestAngle))
                    {
                        bestEnemy = enemy;
                        bestPlayer = null;
                    }
                }
            }

            if (Plugin.ZapPlayers.Value && GameDirector.instance)
            {
                foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
                {
                    if (!player || PlayerIsLocal(player) || PlayerIsDisabled(player)) continue;
                    if (Consider(eye, fwd, PlayerPoint(player), player.transform, ref bestAngle))
                    {
                        bestPlayer = player;
                        bestEnemy = null;
                    }
                }
            }

            return bestEnemy || bestPlayer;
        }

        /// <summary>
        /// Accepts a point only if it lies between 0.2 m and Range away, beats the current best
        /// angle, and is in sight. With LockAngle 20, an enemy at 12° sets the best angle to 12,
        /// and a player at 8° then replaces it.
        /// </summary>
        private bool Consider(Vector3 eye, Vector3 fwd, Vector3 point, Transform root, ref float bestAngle)
        {
            Vector3 toPoint = point - eye;
            float dist = toPoint.magnitude;
            if (dist > Plugin.Range.Value || dist < 0.2f) return false;
            float angle = Vector3.Angle(fwd, toPoint);
            if (angle >= bestAngle) return false;
            if (!InSight(eye, point, root)) return false;
            bestAngle = angle;
            return true;
        }

        /// <summary>
        /// Casts against every layer, ignoring triggers. A hit is passed over if it belongs to this
        /// gun, to the target's hierarchy, to the local player, or lies within the last 0.35 m
        /// before the point; any other hit blocks sight.
        /// </summary>
        private bool InSight(Vector3 eye, Vector3 point, Transform targetRoot)
        {
            Vector3 to = point - eye;
            float dist = to.magnitude;
            RaycastHit[] hits = Physics.RaycastAll(eye, to / dist, dist, ~0, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit hit in hits)
            {
                Transform t = hit.collider.transform;
                if (t.IsChildOf(transform)) continue;
                if (targetRoot && t.IsChildOf(targetRoot)) continue;
                if (hit.distance > dist - 0.35f) continue;
                // look past the local player's own colliders
                PlayerAvatar holder = hit.collider.GetComponentInParent<PlayerAvatar>();
                if (holder != null && PlayerIsLocal(holder)) continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Holding a lock is looser than acquiring one: Range plus 3 m, the separate BreakAngle,
        /// and up to 0.4 s without sight. Any frame with sight resets that grace timer, so brief
        /// occlusions never add up.
        /// </summary>
        private bool TargetStillValid()
        {
            if (!TargetAlive()) return false;
            Camera cam = Camera.main;
            if (!cam) return false;
            Vector3 eye = cam.transform.position;
            Vector3 point = TargetPoint();
            Vector3 toPoint = point - eye;
            if (toPoint.magnitude > Plugin.Range.Value + 3f) return false;
            if (Vector3.Angle(cam.transform.forward, toPoint) > Plugin.BreakAngle.Value) return false;
            if (InSight(eye, point, TargetRoot())) losLostTime = 0f;
            else if ((losLostTime += Time.deltaTime) > 0.4f) return false;
            return true;
        }

        /// <summary>
        /// Scales wobble and shake: players give 0.7, and an enemy whose Type has integer value 2
        /// gives 1.5.
        /// </summary>
        private float TargetWeight
        {
            get
            {
                if (targetPlayer) return 0.7f;
                if (targetEnemy) return 1f + 0.25f * (int)targetEnemy.Type;
                return 1f;
            }
        }

        // While zapping: a restless, uncertain wobble with no controlled direction. The offsets differ per
        // seed and drift over time.
        private void Wobble()
        {
            if (!CameraAim.Instance) return;
            float mag = Plugin.Wobble.Value;
            if (mag <= 0f) return;

            zapTime += Time.deltaTime;
            // ramp rises from 0 to 1 over the first 0.5 s of the zap.
            float ramp = Mathf.Clamp01(zapTime / 0.5f);
            float t = Time.time * 0.85f;
            // Noise centred on zero gives up to ±75 on X and ±45 on Y before scaling. With Wobble
            // 1, weight 1, full ramp and a 0.016 s frame, the most X can move in one frame is 1.2.
            float x = (Mathf.PerlinNoise(t, seedX) - 0.5f) * 2f * 75f;
            float y = (Mathf.PerlinNoise(seedY, t) - 0.5f) * 2f * 45f;
            float power = mag * TargetWeight * ramp * Time.deltaTime;
            CameraAim.Instance.AdditiveAimX(x * power);
            CameraAim.Instance.AdditiveAimY(y * power);
        }

        /// <summary>
        /// Only the holder call, with holder true, shakes the camera; the strength scales with the
        /// Shake setting and the target weight.
        /// </summary>
        private void Shake(bool holder)
        {
            if (!GameDirector.instance || Plugin.Shake.Value <= 0f) return;
            float k = Plugin.Shake.Value;
            if (holder && GameDirector.instance.CameraShake)
                GameDirector.instance.CameraShake.Shake(1.2f * k * TargetWeight, 0.1f);
        }

        private void Fizz()
        {
            if (sfx && dudClip) sfx.PlayOneShot(dudClip, 0.5f);
        }

        private void HostLogic()
        {
            // Gameplay effects run only on the master client or in singleplayer; other clients
            // only show the beam.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (!zapping) return;

            // The host can end the beam on its own when the target is gone, nobody grabs the gun,
            // or the battery is empty.
            if (!TargetAlive() || (physGrabObject && !physGrabObject.grabbed) || !HasBattery)
            {
                SendStop(false);
                return;
            }

            // Drains 100 units of battery over BatterySeconds: with BatterySeconds 20 that is 5
            // units per second, clamped at zero.
            if (battery)
                battery.batteryLife = Mathf.Max(0f, battery.batteryLife - (100f / Plugin.BatterySeconds.Value) * Time.deltaTime);

            hostTick -= Time.deltaTime;
            if (hostTick > 0f) return;
            hostTick = 0.25f;

            if (targetEnemy)
            {
                // The stun is re-set every tick, so it lasts as long as the beam, but only for
                // enemies CanStun allows that have a stunned state.
                if (CanStun(targetEnemy) && EnemyHasStunned(targetEnemy))
                    EnemyStunned(targetEnemy).Set(1f);

                damageCarry += Plugin.DamagePerSecond.Value * 0.25f;
                int dmg = Mathf.FloorToInt(damageCarry);
                if (dmg > 0 && EnemyHasHealth(targetEnemy))
                {
                    EnemyHealth health = EnemyHealthRef(targetEnemy);
                    if (health)
                    {
                        damageCarry -= dmg;
                        Vector3 hurtDir = muzzle
                            ? (targetEnemy.transform.position - muzzle.position).normalized
                            : Vector3.zero;
                        health.Hurt(dmg, hurtDir);
                    }
                }
            }
            else if (targetPlayer)
            {
                // Players take no damage; the zap keeps them tumbling instead.
                PlayerTumble tumble = PlayerTumbleRef(targetPlayer);
                if (tumble)
                {
                    tumble.TumbleRequest(true, false);
                    // An override of 1.2 s outlasts the 0.25 s tick, so the tumble never lapses
                    // while the beam holds.
                    tumble.TumbleOverrideTime(1.2f);
                }
            }
        }

        /// <summary>
        /// Types from VeryHeavy up can never be stunned; Heavy types only when StunHeavyEnemies is
        /// set.
        /// </summary>
        private bool CanStun(Enemy e)
        {
            if (e.Type >= EnemyType.VeryHeavy) return false;
            if (e.Type >= EnemyType.Heavy && !Plugin.StunHeavyEnemies.Value) return false;
            return true;
        }

        private void SendStart(Enemy enemy, PlayerAvatar player)
        {
            // Recorded as the owner actor, so IAmOwner stays true only on this client.
            int actor = SemiFunc.IsMultiplayer() && PhotonNetwork.LocalPlayer != null
                ? PhotonNetwork.LocalPlayer.ActorNumber
                : 0;

            // Starts locally before the RPC, so the holder sees the beam at once.
            StartLocal(enemy, player, actor);

            if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
            {
                // Identify the target by its PhotonView (the PlayerAvatar or EnemyParent one).
                PhotonView targetView = enemy
                    ? enemy.GetComponentInParent<PhotonView>()
                    : player.GetComponent<PhotonView>();
                if (targetView)
                    photonView.RPC(nameof(ZapGun_StartRPC), RpcTarget.Others, targetView.ViewID, player != null, actor);
            }
        }

        private void SendStop(bool overheated)
        {
            // This guard stops a second stop, for example from holder and host in the same frame,
            // from repeating the effects and the RPC.
            if (!zapping) return;
            StopLocal(overheated);
            if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                photonView.RPC(nameof(ZapGun_StopRPC), RpcTarget.Others, overheated);
        }

        [PunRPC]
        private void ZapGun_StartRPC(int targetViewId, bool isPlayer, int actor)
        {
            // If the view or a matching component cannot be found on this client, the RPC is
            // dropped and no beam shows here.
            PhotonView targetView = PhotonView.Find(targetViewId);
            if (!targetView) return;

            Enemy enemy = null;
            PlayerAvatar player = null;
            if (isPlayer)
                player = targetView.GetComponent<PlayerAvatar>() ?? targetView.GetComponentInChildren<PlayerAvatar>();
            else
                enemy = targetView.GetComponentInChildren<Enemy>(true) ?? targetView.GetComponentInParent<Enemy>();

            if (enemy || player)
                StartLocal(enemy, player, actor);
        }

        [PunRPC]
        private void ZapGun_StopRPC(bool overheated)
        {
            StopLocal(overheated);
        }

        /// <summary>
        /// Resets the per-zap timers. The master client also freezes an enemy target for 0.15 s.
        /// </summary>
        private void StartLocal(Enemy enemy, PlayerAvatar player, int actor)
        {
            zapping = true;
            targetEnemy = enemy;
            targetPlayer = player;
            ownerActor = actor;
            zapTime = 0f;
            losLostTime = 0f;
            hostTick = 0f;
            sparkTimer = 0f;

            if (SemiFunc.IsMasterClientOrSingleplayer() && enemy)
                enemy.Freeze(0.15f);
        }

        /// <summary>
        /// Runs on every client; an overheated stop sets the lockout and plays the snap and hiss
        /// together.
        /// </summary>
        private void StopLocal(bool overheated)
        {
            zapping = false;
            targetEnemy = null;
            targetPlayer = null;
            if (overheated)
            {
                overheat = Plugin.OverheatSeconds.Value;
                if (sfx)
                {
                    if (snapClip) sfx.PlayOneShot(snapClip, 0.9f);
                    if (hissClip) sfx.PlayOneShot(hissClip, 0.6f);
                }
            }
        }

        /// <summary>
        /// False when no target is set, so TargetPoint is only reached after this check passes.
        /// </summary>
        private bool TargetAlive()
        {
            if (targetEnemy)
                return targetEnemy.isActiveAndEnabled && targetEnemy.CenterTransform;
            if (targetPlayer)
                return targetPlayer.isActiveAndEnabled && !PlayerIsDisabled(targetPlayer);
            return false;
        }

        private Vector3 TargetPoint()
        {
            if (targetEnemy) return targetEnemy.CenterTransform.position;
            return PlayerPoint(targetPlayer);
        }

        private Transform TargetRoot()
        {
            if (targetEnemy)
            {
                EnemyParent parent = targetEnemy.GetComponentInParent<EnemyParent>();
                return parent ? parent.transform : targetEnemy.transform;
            }
            if (targetPlayer)
                return targetPlayer.transform;
            return null;
        }

        /// <summary>
        /// Aims 0.35 m below the player's vision transform, or 1 m above the avatar root if there
        /// is none.
        /// </summary>
        private static Vector3 PlayerPoint(PlayerAvatar p)
        {
            PlayerVisionTarget vt = p.PlayerVisionTarget;
            if (vt && vt.VisionTransform)
                return vt.VisionTransform.position - Vector3.up * 0.35f;
            return p.transform.position + Vector3.up * 1f;
        }

        private void DrawBeam()
        {
            // Every client draws from the shared zapping state; any missing piece hides the
            // visuals.
            if (!zapping || !TargetAlive() || !muzzle)
            {
                SetVisuals(false);
                return;
            }

            Vector3 a = muzzle.position;
            Vector3 b = TargetPoint();
            float len = Vector3.Distance(a, b);
            // The control point sits 45% of the beam length out along the muzzle's forward, so the
            // beam leaves the barrel straight and then curves to the target.
            Vector3 ctrl = a + muzzle.forward * len * 0.45f;

            jitterTimer -= Time.deltaTime;
            if (jitterTimer <= 0f)
            {
                // Fresh random offsets every 0.035 s make the crackle flicker at a steady rate
                // whatever the frame rate.
                jitterTimer = 0.035f;
                for (int i = 0; i < BeamPoints; i++)
                    jitter[i] = Random.insideUnitSphere;
            }

            for (int i = 0; i < BeamPoints; i++)
            {
                float u = i / (float)(BeamPoints - 1);
                // Quadratic Bézier between muzzle a and target b, with u running from 0 to 1 over
                // the points.
                Vector3 p = (1f - u) * (1f - u) * a + 2f * (1f - u) * u * ctrl + u * u * b;
                // The sine keeps both ends fixed, and short beams jitter less: at the midpoint of
                // a 2 m beam the offset is at most 0.06 × 0.6 = 0.036.
                p += jitter[i] * 0.06f * Mathf.Sin(u * Mathf.PI) * Mathf.Min(1f, len * 0.3f);
                beam.SetPosition(i, p);
            }
            if (beam) beam.enabled = true;

            if (buzz && !buzz.isPlaying)
            {
                // Starts the buzz at a random offset with a pitch that drifts between 1 and 1.15,
                // so it does not sound looped.
                buzz.time = Random.Range(0f, 0.9f);
                buzz.Play();
            }
            if (buzz) buzz.pitch = 1f + Mathf.PerlinNoise(Time.time * 3f, 7f) * 0.15f;

            if (GameDirector.instance && GameDirector.instance.CameraShake && Plugin.Shake.Value > 0f)
                GameDirector.instance.CameraShake.ShakeDistance(0.6f * Plugin.Shake.Value, 2f, 8f, b, 0.1f);

            if (impact)
            {
                if (!impact.activeSelf) impact.SetActive(true);
                impact.transform.position = b;
                sparkTimer -= Time.deltaTime;
                if (sparkTimer <= 0f)
                {
                    // Restarts all impact particles, including those on inactive children, every
                    // 0.35 s.
                    sparkTimer = 0.35f;
                    foreach (ParticleSystem system in impact.GetComponentsInChildren<ParticleSystem>(true))
                        system.Play(true);
                }
            }
        }

        private void DrawOverheat()
        {
            // A property block sets emission on this renderer without creating a new material
            // instance.
            if (!bodyRenderer) return;
            bodyRenderer.GetPropertyBlock(mpb);
            if (overheat > 0f)
            {
                // The flash pulses between 0.2 and 1.0. Heat stays at full until the last second
                // of overheat, then fades from the hot colour to white: at 0.5 s left it is
                // halfway.
                float flash = 0.6f + 0.4f * Mathf.Sin(Time.time * 10f);
                float heat = Mathf.Clamp01(overheat);
                mpb.SetColor("_EmissionColor", Color.Lerp(Color.white * 1.6f,
                    new Color(4.0f, 0.35f, 0.1f) * flash, heat));
            }
            else
            {
                mpb.SetColor("_EmissionColor", Color.white * 1.6f);
            }
            bodyRenderer.SetPropertyBlock(mpb);
        }

        private void SetVisuals(bool on)
        {
            // Each part is toggled only when its state differs, so calling this every idle frame
            // is cheap.
            if (beam && beam.enabled != on) beam.enabled = on;
            if (impact && impact.activeSelf != on) impact.SetActive(on);
            if (buzz && !on && buzz.isPlaying) buzz.Stop();
        }
    }
}
