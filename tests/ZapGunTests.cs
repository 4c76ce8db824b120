/*
 * Drives a zap gun mod through a simulated level: each test builds a Level, begins the gun's
 * ZapController, holds the gun, then advances time with Level.Run, with the trigger held or
 * released. It asserts on enemy freeze, stun and health, player tumbles, battery drain, beam,
 * impact, glow and the recorded one-shot sounds. The constructor resets shared static config and
 * network flags so every test starts from the same defaults. Setup, Lock and Block compose the
 * common steps. Timings are built from Level.Frame and live config values, so the assertions track
 * those settings rather than fixed seconds.
 */
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using ZapGun;

// The stand-ins hold global state, so these run one at a time, in one class, each on a new level.
public class ZapGunTests
{
    /// <summary>
    /// One simulated frame; tests offset by two or three of these to land just before or just after
    /// a threshold such as the scan time.
    /// </summary>
    private const float F = Level.Frame;
    /// <summary>
    /// Default enemy spot: height 1.6, five units ahead and 0.3 to the side, so it sits near but
    /// not exactly on the aim line.
    /// </summary>
    private static readonly Vector3 Ahead = new Vector3(0.3f, 1.6f, 5f);
    private Level level;
    private ZapController zap;

    /// <summary>
    /// xUnit creates a new instance for every test, so this reset runs before each one; the config
    /// values are static and would otherwise carry over between tests.
    /// </summary>
    public ZapGunTests()
    {
        Level.LoadPlugin();
        StandIn.ClearScene();
        PhotonNetwork.InRoom = false;
        PhotonNetwork.IsMasterClient = false;
        PhotonNetwork.LocalPlayer = null;
        SemiFunc.SetHeld(InputKey.Grab, false);
        Plugin.ZapPlayers.Value = false;
        Plugin.StunHeavyEnemies.Value = false;
        Plugin.Wobble.Value = 1f;
    }

    /// <summary>
    /// Read live, so the tests follow whatever scan time the config holds.
    /// </summary>
    private float Scan => Plugin.ScanSeconds.Value;
    /// <summary>
    /// Tests identify sounds by clip name; this is null when nothing has played yet.
    /// </summary>
    private string LastSound => zap.sfx.oneShots.Count == 0 ? null : zap.sfx.oneShots.Last().name;
    private int Sounds(string name) => zap.sfx.oneShots.Count(c => c.name == name);

    // A level with the gun held and one enemy, or none when `type` is null.
    private Enemy Setup(EnemyType? type = EnemyType.Medium, Vector3? at = null)
    {
        level = new Level();
        // With no type, no enemy is added and the level holds only the gun.
        Enemy e = type.HasValue ? level.AddEnemy("E", type.Value, at ?? Ahead, 201) : null;
        zap = level.Begin();
        level.Hold(true);
        return e;
    }

    /// <summary>
    /// Holds for the scan time plus three frames; Z2 shows a lock is not reached at scan minus two
    /// frames but is reached three frames later, so this margin is enough to pass the threshold.
    /// </summary>
    private void Lock() => level.Run(Scan + 3 * F, true);

    private void Block(Vector3 target)
    {
        // The midpoint between eye and target lies on the line of sight; for example, an eye at
        // (0,1.6,0) and a target at (0.3,1.6,5) put the wall at (0.15,1.6,2.5).
        level.Wall.transform.position = (level.Eye.position + target) * 0.5f;
        level.Wall.SetActive(true);
    }

    [Fact]
    public void Z1_LoadedPluginConvertsEachGun()
    {
        Setup(null);
        // Unity objects convert to false when null or destroyed, so this checks that every part
        // the conversion adds exists.
        Assert.True(zap.muzzle && zap.beam && zap.impact && zap.buzz && zap.sfx && zap.bodyRenderer);
        Assert.True(zap.beam.positionCount >= ZapController.BeamPoints);
        Assert.True(level.Gun.GetComponent<ItemToggle>().disabled);
        Assert.Equal("Sound Effects", zap.buzz.outputAudioMixerGroup.name);
        Assert.Equal("Sound Effects", zap.sfx.outputAudioMixerGroup.name);

        // A second level without a sound-effects mixer group checks that the one-shots fall back
        // to the Master group.
        StandIn.ClearScene();
        zap = new Level(soundEffectsGroup: false).Begin();
        Assert.Equal("Master", zap.sfx.outputAudioMixerGroup.name);
    }

    [Fact]
    public void Z2_LocksAfterScanSecondsAndARestartsOnRelease()
    {
        Enemy e = Setup();
        // At 60% of the scan time the scan sound is playing and the camera shakes.
        level.Run(Scan * 0.6f, true);
        Assert.Equal("ZapScan", LastSound);
        Assert.True(zap.sfx.isPlaying && level.Shake.strength > 0f);
        // One released frame stops the scan. The next hold restarts the timer: scan minus two
        // frames leaves freezeTime at 0, and three frames more lock, setting it to 0.15.
        level.Run(F, false);
        Assert.False(zap.sfx.isPlaying);
        level.Run(Scan - 2 * F, true);
        Assert.Equal(0f, e.freezeTime);
        level.Run(3 * F, true);
        Assert.Equal(0.15f, e.freezeTime);
    }

    [Fact]
    public void Z2_NearestToTheAimWinsAndBlockedOrFarTargetsAreNot()
    {
        Setup(null);
        // Near is closer but about 13 degrees off the forward axis, while OnAim is farther but
        // about 2.5 degrees off; the lock picks OnAim, so the choice goes by angle, not distance.
        Enemy near = level.AddEnemy("Near", EnemyType.Light, new Vector3(-0.7f, 1.6f, 3f), 201);
        Enemy onAim = level.AddEnemy("OnAim", EnemyType.Light, new Vector3(0.4f, 1.6f, 9f), 202);
        Lock();
        Assert.Equal((0f, 0.15f), (near.freezeTime, onAim.freezeTime));

        float farOff = Plugin.Range.Value + 1f;
        float wide = Plugin.LockAngle.Value + 2f;
        // Case 0 is beyond range, case 1 is wider than the lock angle, and case 2 is the default
        // spot behind the wall; each must give the dud and no freeze.
        foreach (int c in new[] { 0, 1, 2 })
        {
            StandIn.ClearScene();
            Vector3 at = c == 0 ? new Vector3(0f, 1.6f, farOff)
                : c == 1 ? new Vector3(5f * Mathf.Sin(wide * Mathf.PI / 180f), 1.6f, 5f) : Ahead;
            Enemy e = Setup(EnemyType.Light, at);
            if (c == 2) Block(at);
            Lock();
            Assert.Equal(0f, e.freezeTime);
            Assert.Equal("ZapDud", LastSound);
        }
    }

    [Fact]
    public void Z2_PlayersOnlyWhenAllowedAndStrictlyNearer()
    {
        Enemy e = Setup(EnemyType.Light, new Vector3(0.5f, 1.5f, 5f));
        // Same sits at the mirrored side offset of the enemy, so it is not strictly nearer the
        // aim, and the enemy keeps the lock.
        PlayerAvatar same = level.AddPlayer("Same", new Vector3(-0.5f, 0.25f, 5f), 301);
        Plugin.ZapPlayers.Value = true;
        Lock();
        Assert.Equal(0.15f, e.freezeTime);
        Assert.False(same.tumble.isTumbling);

        // Only case 0 zaps the player: it is nearer the aim (x −0.2 against 0.5) and player
        // zapping is on. Case 1 turns the option off, case 2 makes it the local player and case 3
        // disables it; in those cases the enemy is frozen instead.
        foreach (int c in new[] { 0, 1, 2, 3 })
        {
            StandIn.ClearScene();
            e = Setup(EnemyType.Light, new Vector3(0.5f, 1.5f, 5f));
            PlayerAvatar p = level.AddPlayer("P", new Vector3(-0.2f, 0.25f, 5f), 301);
            Plugin.ZapPlayers.Value = c != 1;
            p.isLocal = c == 2;
            p.isDisabled = c == 3;
            Lock();
            Assert.Equal(c == 0, p.tumble.isTumbling);
            Assert.Equal(c == 0 ? 0f : 0.15f, e.freezeTime);
        }
    }

    [Fact]
    public void Z2_NoTargetOrEmptyBatteryGivesTheDud()
    {
        Setup(null);
        // With no target the lock gives the dud. Holding on, no new scan starts within 0.5 s, but
        // one does within 0.65 s.
        Lock();
        Assert.Equal("ZapDud", LastSound);
        level.Run(0.5f, true);
        Assert.Equal(1, Sounds("ZapScan"));
        level.Run(0.15f, true);
        Assert.Equal(2, Sounds("ZapScan"));

        StandIn.ClearScene();
        Setup();
        // With an almost empty battery, a released frame followed by a new hold gives the dud at
        // once and never plays the scan sound.
        level.Battery.batteryLife = 0.01f;
        level.Run(F, false);
        level.Run(0.5f, true);
        Assert.Equal("ZapDud", LastSound);
        Assert.Equal(0, Sounds("ZapScan"));
    }

    [Fact]
    public void Z3_HostDamagesStunsFreezesAndDrainsTheBattery()
    {
        Enemy e = Setup();
        EnemyHealth health = e.GetComponent<EnemyHealth>();
        // Stopping two frames short of a lock makes the next 55 frames cover the lock moment and
        // the first damage ticks.
        level.Run(Scan - 2 * F, true);
        var hits = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 55; i++)
        {
            int before = health.healthCurrent;
            level.Run(F, true);
            if (health.healthCurrent != before) hits.Add(before - health.healthCurrent);
        }
        // Exactly four health changes are expected in those frames, alternating 1 and 2 points.
        Assert.Equal(new[] { 1, 2, 1, 2 }, hits);
        Assert.Equal(0.15f, e.freezeTime);
        Assert.Equal(1f, e.GetComponent<EnemyStateStunned>().stunTime);

        // The battery counts to 100. After half the battery time less a second it is near 50.
        // After the rest plus 0.2 s it is drained, the beam is off, and running dry plays no snap.
        level.Run(Plugin.BatterySeconds.Value / 2f - 1f, true);
        Assert.InRange(level.Battery.batteryLife, 48f, 52f);
        level.Run(Plugin.BatterySeconds.Value / 2f + 0.2f, true);
        Assert.True(level.Battery.batteryLife <= 0.01f);
        Assert.False(zap.beam.enabled);
        Assert.Equal(0, Sounds("ZapSnap"));
    }

    [Fact]
    public void Z3_StunByWeightClass()
    {
        // Medium always stuns, Heavy only with StunHeavyEnemies on, and VeryHeavy never, even with
        // it on. Health drops below 100 in every case, so damage does not depend on the stun.
        foreach ((EnemyType type, bool heavyOn, bool stunned) in new[]
        {
            (EnemyType.Medium, false, true), (EnemyType.Heavy, false, false),
            (EnemyType.Heavy, true, true), (EnemyType.VeryHeavy, true, false),
        })
        {
            StandIn.ClearScene();
            Plugin.StunHeavyEnemies.Value = heavyOn;
            Enemy e = Setup(type);
            Lock();
            Assert.Equal(stunned, e.GetComponent<EnemyStateStunned>().stunTime > 0f);
            Assert.True(e.GetComponent<EnemyHealth>().healthCurrent < 100);
        }
    }

    [Fact]
    public void Z3_PlayerTumblesAndZapEndsWithTargetOrGrip()
    {
        Plugin.ZapPlayers.Value = true;
        Setup(null);
        PlayerTumble tumble = level.AddPlayer("P", new Vector3(0f, 0.25f, 5f), 301).tumble;
        Lock();
        Assert.True(tumble.isTumbling);
        // A zapped player tumbles with an override time of 1.2.
        Assert.Equal(1.2f, tumble.overrideTime);

        // The beam must drop within one frame, both when the grip is released and when the target
        // object is deactivated.
        foreach (bool letGo in new[] { false, true })
        {
            StandIn.ClearScene();
            Enemy e = Setup();
            Lock();
            Assert.True(zap.beam.enabled);
            if (letGo) level.Hold(false);
            else e.gameObject.SetActive(false);
            level.Run(F, true);
            Assert.False(zap.beam.enabled);
        }
    }

    [Fact]
    public void Z4_ReleaseCoolsDownAndALostTargetOverheats()
    {
        Setup();
        Lock();
        // A released lock ends without overheat: holding again, there is still one scan sound at
        // 0.3 s and a second by 0.45 s.
        level.Run(F, false);
        Assert.False(zap.beam.enabled);
        level.Run(0.3f, true);
        Assert.Equal(1, Sounds("ZapScan"));
        level.Run(0.15f, true);
        Assert.Equal(2, Sounds("ZapScan"));

        // A target past range and one past the break angle must each snap and hiss once, then give
        // only the dud until the overheat time has passed.
        foreach (bool far in new[] { true, false })
        {
            StandIn.ClearScene();
            Enemy e = Setup();
            Lock();
            float angle = Plugin.BreakAngle.Value + 2f;
            // 4·sin(90°−angle) equals 4·cos(angle), so the enemy sits four units out, angle
            // degrees off the forward axis.
            e.CenterTransform.position = far ? new Vector3(0f, 1.6f, Plugin.Range.Value + 3.5f)
                : new Vector3(4f * Mathf.Sin(angle * Mathf.PI / 180f), 1.6f, 4f * Mathf.Sin((90f - angle) * Mathf.PI / 180f));
            level.Run(F, true);
            Assert.False(zap.beam.enabled);
            Assert.Equal((1, 1), (Sounds("ZapSnap"), Sounds("ZapHiss")));
            // While overheated a new hold gets only the dud. After a release, holding for overheat
            // minus 0.5 s still leaves one scan, and 0.4 s more starts a second.
            level.Run(F, false);
            level.Run(0.2f, true);
            Assert.Equal("ZapDud", LastSound);
            level.Run(F, false);
            level.Run(Plugin.OverheatSeconds.Value - 0.5f, true);
            Assert.Equal(1, Sounds("ZapScan"));
            level.Run(0.4f, true);
            Assert.Equal(2, Sounds("ZapScan"));
        }
    }

    [Fact]
    public void Z4_SightMayDropForUnderHalfASecond()
    {
        Enemy e = Setup();
        Lock();
        // Blocked for 0.35 s the beam holds. One clear frame resets that allowance, so another
        // 0.35 s still holds, but at 0.45 s blocked it snaps once.
        Block(e.CenterTransform.position);
        level.Run(0.35f, true);
        Assert.True(zap.beam.enabled);
        level.Wall.SetActive(false);
        level.Run(F, true);
        level.Wall.SetActive(true);
        level.Run(0.35f, true);
        Assert.True(zap.beam.enabled);
        level.Run(0.1f, true);
        Assert.False(zap.beam.enabled);
        Assert.Equal(1, Sounds("ZapSnap"));
    }

    [Fact]
    public void Z4_WobbleGrowsWithTheTargetsWeight()
    {
        float Wobble(EnemyType type, float strength)
        {
            StandIn.ClearScene();
            Plugin.Wobble.Value = strength;
            Setup(type);
            // Fixed noise seeds and a fixed clock make the wobble repeatable, so the runs differ
            // only by the target's weight and the strength setting.
            AccessTools.FieldRefAccess<ZapController, float>("seedX")(zap) = 10f;
            AccessTools.FieldRefAccess<ZapController, float>("seedY")(zap) = 60f;
            Time.time = 5f;
            Lock();
            level.Run(1f, true);
            // The wobble is read as the larger absolute camera aim offset after one second of
            // zapping.
            return Mathf.Max(System.Math.Abs(level.Aim.aimX), System.Math.Abs(level.Aim.aimY));
        }

        float light = Wobble(EnemyType.Light, 1f);
        Assert.True(light > 0.5f);
        Assert.True(Wobble(EnemyType.VeryHeavy, 1f) > light * 1.3f);
        // A strength of zero must give no wobble at all.
        Assert.Equal(0f, Wobble(EnemyType.VeryHeavy, 0f));
    }

    [Fact]
    public void Z5_OwnerStartAndStopReachTheOtherClient()
    {
        // Two levels model two clients, each with its own copy of the enemy under the same number
        // 201. Each client calls Begin while it is entered, and actor 1 is the master.
        var owner = new Level();
        Enemy ownerEnemy = owner.AddEnemy("E", EnemyType.Medium, Ahead, 201);
        var other = new Level();
        Enemy otherEnemy = other.AddEnemy("E", EnemyType.Medium, Ahead, 201);
        PhotonNetwork.InRoom = true;
        Enter(owner, other, 1);
        zap = owner.Begin();
        Enter(other, owner, 2);
        ZapController copy = other.Begin();

        Enter(owner, other, 1);
        level = owner;
        owner.Hold(true);
        Lock();
        Assert.Equal(0.15f, ownerEnemy.freezeTime);

        Enter(other, owner, 2);
        // The other client never holds the trigger, so its beam comes only from the owner's start
        // reaching it. The beam ends on its own enemy copy without freezing or damaging it.
        other.Run(0.5f, false);
        Assert.True(copy.beam.enabled);
        Vector3 end = copy.beam.GetPosition(ZapController.BeamPoints - 1);
        Assert.True(Vector3.Distance(otherEnemy.CenterTransform.position, end) < 1e-4f);
        Assert.Equal((0f, 100), (otherEnemy.freezeTime, otherEnemy.GetComponent<EnemyHealth>().healthCurrent));

        Enter(owner, other, 1);
        // Blocking sight for 0.5 s goes past the allowed dropout and ends the owner's zap.
        Block(ownerEnemy.CenterTransform.position);
        owner.Run(0.5f, true);
        Assert.False(zap.beam.enabled);

        Enter(other, owner, 2);
        other.Run(F, false);
        Assert.False(copy.beam.enabled);
        // The stop reaches the copy as a snap followed by a hiss, with no other sound played on
        // it.
        Assert.Equal(new[] { "ZapSnap", "ZapHiss" }, copy.sfx.oneShots.Select(c => c.name));
    }

    // Runs this client's frames: its objects alone active, its directors the game's, its player local.
    private static void Enter(Level client, Level away, int actor)
    {
        // The away level is hidden first so lookups and updates see only this client's objects;
        // the static singletons are then pointed at this client's own ones.
        away.Root.SetActive(false);
        client.Root.SetActive(true);
        PlayerController.instance = client.LocalPlayer.GetComponent<PlayerController>();
        CameraAim.Instance = client.Aim;
        GameDirector.instance = client.Root.GetComponentsInChildren<GameDirector>(true)[0];
        EnemyDirector.instance = client.Root.GetComponentsInChildren<EnemyDirector>(true)[0];
        AudioManager.instance = client.Root.GetComponentsInChildren<AudioManager>(true)[0];
        PhotonNetwork.LocalPlayer = new Player(actor);
        PhotonNetwork.IsMasterClient = actor == 1;
    }

    [Fact]
    public void Z6_BeamImpactBuzzAndGlow()
    {
        Enemy e = Setup();
        Lock();
        Vector3 target = e.CenterTransform.position;
        // The beam runs from the muzzle to the target centre, with the impact effect placed at the
        // target.
        Assert.Equal(zap.muzzle.position, zap.beam.GetPosition(0));
        Assert.True(Vector3.Distance(target, zap.beam.GetPosition(ZapController.BeamPoints - 1)) < 1e-4f);
        Assert.Equal(target, zap.impact.transform.position);
        Assert.True(zap.impact.GetComponent<ParticleSystem>().isPlaying && zap.buzz.isPlaying);

        // Deactivating the gun clears beam, impact and buzz; after reactivating, one held frame
        // brings the beam back.
        level.Gun.SetActive(false);
        Assert.False(zap.beam.enabled || zap.impact.activeSelf || zap.buzz.isPlaying);
        level.Gun.SetActive(true);
        level.Run(F, true);
        Assert.True(zap.beam.enabled);

        // Moving the target 40 units ahead loses it. The body then glows hot red (red over eight
        // times green) and returns to white times 1.6 once the overheat time has passed with the
        // trigger released.
        e.CenterTransform.position = new Vector3(0f, 1.6f, 40f);
        level.Run(F, true);
        Assert.False(zap.beam.enabled || zap.impact.activeSelf || zap.buzz.isPlaying);
        var glow = new MaterialPropertyBlock();
        zap.bodyRenderer.GetPropertyBlock(glow);
        Color hot = glow.GetColor("_EmissionColor");
        Assert.True(hot.r > 8f * hot.g);
        level.Run(Plugin.OverheatSeconds.Value + 0.1f, false);
        zap.bodyRenderer.GetPropertyBlock(glow);
        Assert.Equal(Color.white * 1.6f, glow.GetColor("_EmissionColor"));
    }

    [Fact]
    public void Z7_SoundsLastTheirLengthAndAreNotSilent()
    {
        Setup(null);
        // The scan sound lasts the requested seconds, to four decimal places.
        Assert.Equal(2.5f, ZapConvert.ScanSound(2.5f).length, 4);
        Assert.True(zap.buzz.clip.length > 0.9f);
        foreach (AudioClip clip in new[] { ZapConvert.ScanSound(1f), ZapConvert.HissSound(), ZapConvert.SnapSound(), ZapConvert.DudSound(), zap.buzz.clip })
        {
            // Each clip must have a sample above 0.1 in absolute value, so none is silent; the
            // clip name labels any failure.
            var data = new float[clip.samples];
            clip.GetData(data, 0);
            Assert.True(data.Max(System.Math.Abs) > 0.1f, clip.name);
        }
    }
}
