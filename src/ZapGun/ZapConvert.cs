using System;
using HarmonyLib;
using UnityEngine;

namespace ZapGun
{
    // Makes each gun item a zap gun once the game has set it up, and builds the zap gun's sounds.
    [HarmonyPatch(typeof(ItemGun), "Start")]
    public static class ZapConvert
    {
        private const int Rate = 44100;
        private static readonly System.Random noise = new System.Random(7);
        private static AudioClip buzzClip;

        private static void Postfix(ItemGun __instance)
        {
            GameObject gun = __instance.gameObject;

            Transform muzzle = Child(gun, "ZapMuzzle").transform;
            // The barrel's end, along the gun's forward.
            muzzle.localPosition = new Vector3(0f, 0.05f, 0.35f);

            // A LineRenderer needs an object of its own beside the item's MeshRenderer.
            LineRenderer beam = Child(gun, "ZapBeam").AddComponent<LineRenderer>();
            beam.positionCount = ZapController.BeamPoints;
            beam.enabled = false;

            GameObject impact = Child(gun, "ZapImpact");
            impact.AddComponent<ParticleSystem>();
            impact.SetActive(false);

            if (!buzzClip) buzzClip = BuzzSound();
            AudioSource buzz = gun.AddComponent<AudioSource>();
            buzz.clip = buzzClip;
            buzz.loop = true;

            ZapController zap = gun.AddComponent<ZapController>();
            zap.muzzle = muzzle;
            zap.beam = beam;
            zap.impact = impact;
            zap.buzz = buzz;
            zap.sfx = gun.AddComponent<AudioSource>();
            zap.bodyRenderer = __instance.GetComponentInChildren<MeshRenderer>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // A charge-up lasting exactly `seconds`: a tone rising from 220 to 1320 Hz as it swells.
        public static AudioClip ScanSound(float seconds)
        {
            return Make("ZapScan", seconds, t =>
            {
                double phase = 2 * Math.PI * (220 * t + 1100 * t * t / (2 * seconds));
                return (float)(Math.Sin(phase) * (0.2 + 0.6 * t / seconds));
            });
        }

        // Steam escaping: noise dying away over 0.9 s.
        public static AudioClip HissSound()
        {
            return Make("ZapHiss", 0.9f, t => Noise() * 0.5f * (1f - t / 0.9f));
        }

        // A sharp crack: a noise burst and a low thump, both gone within 0.15 s.
        public static AudioClip SnapSound()
        {
            return Make("ZapSnap", 0.15f, t => (Noise() * 0.8f + (float)Math.Sin(2 * Math.PI * 90 * t)) * (float)Math.Exp(-t * 40));
        }

        // A dull falling blip for a press that does nothing.
        public static AudioClip DudSound()
        {
            return Make("ZapDud", 0.25f, t => (float)(Math.Sin(2 * Math.PI * (180 * t - 200 * t * t)) * 0.5 * (1 - t / 0.25)));
        }

        // The beam's loop: a 100 Hz hum with a rough edge, 1.2 s long so it can start up to 0.9 s in.
        // Every tone fits whole cycles into the clip, so the loop has no seam.
        private static AudioClip BuzzSound()
        {
            return Make("ZapBuzz", 1.2f, t =>
            {
                double hum = Math.Sin(2 * Math.PI * 100 * t) + 0.5 * Math.Sin(2 * Math.PI * 300 * t);
                return (float)(Math.Sign(hum) * 0.25 + hum * 0.2) + Noise() * 0.1f;
            });
        }

        private static float Noise()
        {
            return (float)(noise.NextDouble() * 2 - 1);
        }

        private static AudioClip Make(string name, float seconds, Func<float, float> wave)
        {
            int samples = (int)Math.Round(seconds * Rate);
            var data = new float[samples];
            for (int i = 0; i < samples; i++)
                data[i] = wave(i / (float)Rate);
            AudioClip clip = AudioClip.Create(name, samples, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
