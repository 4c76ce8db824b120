// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio), which can't be had here: a plain
// scene of GameObjects with the engine's component lifecycle, vector maths, Perlin noise, rays against
// sphere colliders and sound clips held as samples. Nothing is drawn or heard. Only the members this
// project calls, plus StandIn.RunFrame and StandIn.ClearScene for the host example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();

        // Runs one frame of the given length: Start for each live behaviour not yet started, then Update.
        public static void RunFrame(float seconds)
        {
            Time.deltaTime = seconds;
            Time.time += seconds;
            Time.frameCount++;
            List<MonoBehaviour> live = Scene.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in live)
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in live)
                if (b.started && b.isActiveAndEnabled) b.Call("Update");
        }

        public static void ClearScene()
        {
            Scene.Clear();
        }
    }

    public class Object
    {
        public string name;

        public static implicit operator bool(Object o)
        {
            // Here only a null reference is false; Unity's operator also returns false for a
            // destroyed object.
            return !ReferenceEquals(o, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            StandIn.Scene.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            MonoBehaviour[] live = activeInHierarchy ? GetComponentsInChildren<MonoBehaviour>(false) : new MonoBehaviour[0];
            // Deactivating calls OnDisable, but activating never calls OnEnable in this stub,
            // unlike Unity.
            activeSelf = value;
            foreach (MonoBehaviour b in live)
                if (b.enabled) b.Call("OnDisable");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            // In this stub Awake runs at once even on an inactive object, and OnEnable never runs.
            // Unity defers Awake until the object is active and follows it with OnEnable.
            if (c is MonoBehaviour b) b.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : class
        {
            // This walks inactive parents too, whereas Unity's GetComponentInParent without
            // includeInactive skips components on inactive objects.
            for (Transform t = transform; t; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }
    }

    public class Behaviour : Component
    {
        private bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                // Disabling calls OnDisable, but enabling never calls OnEnable here, unlike Unity.
                if (!value && gameObject.activeInHierarchy && this is MonoBehaviour b) b.Call("OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return on && gameObject.activeInHierarchy; } }
    }

    // The engine calls Awake, Start, Update and OnDisable by name, whatever their access.
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Call(string message)
        {
            MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    // No rotation: a child follows its parent's position and forward.
    public class Transform : Component
    {
        private Vector3 ownForward = new Vector3(0f, 0f, 1f);
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get { return parent ? parent.position + localPosition : localPosition; }
            set { localPosition = parent ? value - parent.position : value; }
        }

        public Vector3 forward
        {
            // While a transform has a parent, its own forward is ignored; in Unity a child keeps
            // its own rotation relative to its parent.
            get { return parent ? parent.forward : ownForward; }
            set { ownForward = value.normalized; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t; t = t.parent)
                if (t == other) return true;
            return false;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.x * s, a.y * s, a.z * s); }
        public static Vector3 operator *(float s, Vector3 a) { return a * s; }
        public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.x / s, a.y / s, a.z / s); }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        // Degrees between the two directions.
        public static float Angle(Vector3 from, Vector3 to)
        {
            // A zero vector normalizes to zero here, so the dot is 0 and the result is 90 degrees;
            // Unity returns 0 when either vector is near zero.
            float d = Dot(from.normalized, to.normalized);
            return (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, d))) * 180.0 / Math.PI);
        }

        public override string ToString() { return $"({x:0.00}, {y:0.00}, {z:0.00})"; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        private static readonly int[] perm = Permutation();

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        // 2-D gradient (Perlin) noise, mapped to 0..1.
        public static float PerlinNoise(float x, float y)
        {
            // The table is shuffled with seed 0, so values differ from Unity's PerlinNoise at the
            // same point; only the 0..1 range and the smoothness carry over.
            int xi = FloorToInt(x), yi = FloorToInt(y);
            float xf = x - xi, yf = y - yi;
            xi &= 255;
            yi &= 255;
            float u = Fade(xf), v = Fade(yf);
            float a = Lerp(Grad(perm[perm[xi] + yi], xf, yf), Grad(perm[perm[xi + 1] + yi], xf - 1f, yf), u);
            float b = Lerp(Grad(perm[perm[xi] + yi + 1], xf, yf - 1f), Grad(perm[perm[xi + 1] + yi + 1], xf - 1f, yf - 1f), u);
            return Clamp01(0.5f + 0.5f * Lerp(a, b, v));
        }

        private static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
        private static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        private static float Grad(int hash, float x, float y)
        {
            return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
        }

        private static int[] Permutation()
        {
            var rng = new System.Random(0);
            int[] p = Enumerable.Range(0, 256).OrderBy(_ => rng.Next()).ToArray();
            return p.Concat(p).ToArray();
        }
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed makes every run draw the same numbers, while Unity's sequence differs
        /// between runs unless its seed is set.
        /// </summary>
        private static readonly System.Random rng = new System.Random(1);

        public static float value { get { return (float)rng.NextDouble(); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.magnitude <= 1f) return v;
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        internal static int frameCount;
    }

    public class Camera : Behaviour
    {
        // The first enabled camera in the scene.
        public static Camera main
        {
            get
            {
                // No tag is checked here; Unity's Camera.main only returns a camera tagged
                // MainCamera.
                return StandIn.Scene.Where(g => g.activeInHierarchy)
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
            }
        }
    }

    public enum QueryTriggerInteraction { Ignore }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        // Every sphere the ray enters within maxDistance; a ray that starts inside a sphere misses it.
        // All colliders sit on one layer and none is a trigger, so the mask and the trigger rule are not read.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (GameObject g in StandIn.Scene.Where(o => o.activeInHierarchy))
                foreach (SphereCollider s in g.components.OfType<SphereCollider>())
                {
                    Vector3 oc = origin - s.transform.position;
                    float b = Vector3.Dot(oc, d), c = Vector3.Dot(oc, oc) - s.radius * s.radius;
                    float disc = b * b - c;
                    if (c <= 0f || disc < 0f) continue;
                    float t = -b - (float)Math.Sqrt(disc);
                    if (t < 0f || t > maxDistance) continue;
                    hits.Add(new RaycastHit { collider = s, distance = t });
                }
            return hits.ToArray();
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f); } }

        public static Color operator *(Color c, float s) { return new Color(c.r * s, c.g * s, c.b * s, c.a * s); }

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public override string ToString() { return $"({r:0.00}, {g:0.00}, {b:0.00})"; }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : default(Color); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.colors = new Dictionary<string, Color>(block.colors); }
        public void SetPropertyBlock(MaterialPropertyBlock src) { block.colors = new Dictionary<string, Color>(src.colors); }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
                throw new IndexOutOfRangeException($"SetPosition {index} past positionCount {points.Length}");
            points[index] = position;
        }

        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public class ParticleSystem : Component
    {
        private bool playing;

        // Stops when its object is deactivated.
        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
                p.playing = true;
        }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples { get { return data.Length / channels; } }
        public float length { get { return samples / (float)frequency; } }

        /// <summary>
        /// The stream argument is ignored; the clip always holds all its samples in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] values, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    // Keeps time by the frame clock: a clip plays for its length over pitch, a looping one until Stop.
    public class AudioSource : Behaviour
    {
        private float playEnd, oneShotEnd;
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        /// <summary>
        /// Only Play reads time, and it never advances while playing, unlike Unity's
        /// AudioSource.time.
        /// </summary>
        public float time;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying { get { return Time.time < playEnd || Time.time < oneShotEnd; } }

        public void Play()
        {
            if (!clip) return;
            playEnd = loop ? float.PositiveInfinity : Time.time + (clip.length - time) / pitch;
        }

        /// <summary>
        /// volumeScale is ignored. oneShots is not a Unity member; it only records each clip for
        /// the host and the tests to read.
        /// </summary>
        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            oneShots.Add(shot);
            oneShotEnd = Math.Max(oneShotEnd, Time.time + shot.length / pitch);
        }

        public void Stop()
        {
            playEnd = oneShotEnd = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // Only exact group names match here, while Unity's FindMatchingGroups matches
            // sub-paths in the group hierarchy.
            return groups.Where(g => g.name == subPath).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; private set; }

        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            this.name = name;
            audioMixer = mixer;
            mixer.groups.Add(this);
        }
    }
}
