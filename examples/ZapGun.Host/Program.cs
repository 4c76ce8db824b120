/*
 * Runs one scripted singleplayer fight with the zap gun. It loads the plug-in, places a light and
 * a heavy enemy, and then holds or releases the fire input through level.Run for set spans of
 * seconds. After each span it prints what the gun, the enemies, the battery, the aim and the
 * camera shake show. Each step starts from the state the previous one left, so the order matters:
 * scan, broken scan, lock and zap, release, cooldown, relock, a wall breaking the line of sight,
 * then overheat and recovery.
 */
using System;
using System.Linq;
using UnityEngine;
using ZapGun;

// Plays the host: loads the plug-in, builds a singleplayer level, and drives the gun frame by frame.
public static class Program
{
    public static void Main()
    {
        Level.LoadPlugin();
        var level = new Level();
        Enemy runt = level.AddEnemy("Runt", EnemyType.Light, new Vector3(0.4f, 1.5f, 6f), 201);
        Enemy brute = level.AddEnemy("Brute", EnemyType.Heavy, new Vector3(-1.5f, 1.5f, 7f), 202);
        ZapController zap = level.Begin();
        AudioSource sfx = zap.sfx;
        // The `zap ?` test uses Object's implicit bool, so it prints whether a ZapController came
        // back at all.
        Say($"plug-in loaded; the gun carries {(zap ? "a ZapController" : "no ZapController")}: muzzle at {zap.muzzle.position}, "
            + $"beam of {zap.beam.positionCount} points, sounds into \"{sfx.outputAudioMixerGroup.name}\"");
        foreach (Enemy e in new[] { runt, brute })
        {
            Vector3 to = e.CenterTransform.position - level.Eye.position;
            Say($"{e.transform.parent.gameObject.name} ({e.Type}) at {to.magnitude:0.0} m, {Vector3.Angle(level.Eye.forward, to):0.0} deg from the aim");
        }

        level.Hold(true);
        float scan = Plugin.ScanSeconds.Value;
        // With the default ScanSeconds of 1.5, this holds for 0.75 s. That is half the scan, so
        // summing both freeze times should still give zero.
        level.Run(scan / 2f, true);
        Say($"scanning: \"{sfx.oneShots.Last().name}\" ({sfx.oneShots.Last().length:0.00} s long) playing {sfx.isPlaying}, shake {level.Shake.strength:0.00}, nobody frozen: {runt.freezeTime + brute.freezeTime == 0f}");
        level.Run(0.1f, false);
        // After a 0.1 s release, this hold of 0.85 s stays under 1.5 s, so a lock now would mean
        // the scan had not restarted. The next half scan brings the hold to 1.6 s and locks.
        level.Run(scan / 2f + 0.1f, true);
        Say($"released mid-scan and pressed again: after another {scan / 2f + 0.1f:0.00} s still no lock: {runt.freezeTime == 0f}");
        level.Run(scan / 2f, true);
        // Only one enemy is expected to lock, so a runt with no freeze time is taken to mean brute
        // locked.
        Enemy locked = runt.freezeTime > 0f ? runt : brute;
        Say($"locked on {locked.transform.parent.gameObject.name}, frozen {locked.freezeTime:0.00} s; beam on {zap.beam.enabled}, buzz {zap.buzz.isPlaying}");
        for (int i = 0; i < 4; i++)
        {
            level.Run(0.5f, true);
            Say($"zapping: health {locked.GetComponent<EnemyHealth>().healthCurrent}, stun {locked.GetComponent<EnemyStateStunned>().stunTime:0.0} s, "
                + $"battery {level.Battery.batteryLife:0.0}, aim ({level.Aim.aimX:0.00}, {level.Aim.aimY:0.00}), shake {level.Shake.strength:0.00}, "
                + $"beam end {zap.beam.GetPosition(ZapController.BeamPoints - 1)}");
        }

        level.Run(0.1f, false);
        Say($"released: beam on {zap.beam.enabled}, buzz {zap.buzz.isPlaying}, sparks {zap.impact.activeSelf}");
        // The one-shot count is taken before the press, so the next line can show that pressing
        // 0.2 s after release, inside the cooldown, plays nothing new.
        int shots = sfx.oneShots.Count;
        level.Run(0.2f, true);
        Say($"pressed within the 0.4 s cooldown: new sounds {sfx.oneShots.Count - shots}");
        level.Run(0.3f, true);
        Say($"after the cooldown: \"{sfx.oneShots.Last().name}\"");
        level.Run(scan, true);
        Say($"locked again; battery {level.Battery.batteryLife:0.0}");

        // The wall goes halfway along the line from the eye to runt, so it sits between them. The
        // two holds of 0.3 s and 0.2 s then show the beam outlasting a short block and breaking
        // after 0.5 s.
        level.Wall.transform.position = level.Eye.position + (runt.CenterTransform.position - level.Eye.position) * 0.5f;
        level.Wall.SetActive(true);
        level.Run(0.3f, true);
        Say($"a wall in the way for 0.3 s: beam still on {zap.beam.enabled}");
        level.Run(0.2f, true);
        // This reads the second-to-last one-shot, so at least two sounds must have played by now.
        Say($"after 0.5 s out of sight: beam on {zap.beam.enabled}; sounds \"{sfx.oneShots[sfx.oneShots.Count - 2].name}\" and \"{sfx.oneShots.Last().name}\", "
            + $"glow {Glow(zap)}");
        level.Wall.SetActive(false);
        level.Run(0.1f, false);
        level.Run(0.1f, true);
        Say($"pressed while overheated: \"{sfx.oneShots.Last().name}\"");
        // Staying released for a full OverheatSeconds before reading the glow again shows whether
        // it has cooled.
        level.Run(Plugin.OverheatSeconds.Value, false);
        Say($"{Plugin.OverheatSeconds.Value:0.0} s later the glow is {Glow(zap)}");
    }

    private static Color Glow(ZapController zap)
    {
        // GetPropertyBlock copies the renderer's colours into this block, so reading it leaves the
        // gun unchanged.
        var block = new MaterialPropertyBlock();
        zap.bodyRenderer.GetPropertyBlock(block);
        return block.GetColor("_EmissionColor");
    }

    private static void Say(string what)
    {
        // Each line starts with the frame clock, right-aligned six characters wide.
        Console.WriteLine($"{Time.time,6:0.00} s  {what}");
    }
}
