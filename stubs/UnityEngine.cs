// Stand-in for the game engine, which can't be had here: only the members that the game's scripts
// and the console start call. Engine drives it: frames of fixed length, scenes built in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. Each frame: Start for new scripts, FixedUpdate and a physics step, Update,
    /// the due Invokes and coroutine steps, LateUpdate; then a scene load and Destroy take effect.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame is a fixed 0.02 s, so Time.deltaTime and Time.time follow the frame count
        /// alone, unlike Unity, where deltaTime varies with real time.
        /// </summary>
        public const float frameLength = 0.02f;
        /// <summary>Scene builders by build index, as the engine's scene files would be.</summary>
        public static readonly List<Action> scenes = new List<Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal static int activeScene, sceneToLoad = -1;

        /// <summary>Empties the world, the clock, the input and the cached PlayerPrefs.</summary>
        public static void Reset()
        {
            objects.ToList().ForEach(Kill);
            destroying.Clear();
            invokes.Clear();
            routines.Clear();
            Physics2D.touching.Clear();
            Time.frameCount = 0;
            PlayerPrefs.values = null;
            Input.phase = null;
            AudioListener.pause = false;
            sceneToLoad = -1;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / frameLength); i++) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            foreach (var s in Scripts().Where(s => !s.started))
            {
                s.started = true;
                Send(s, "Start");
            }
            // FixedUpdate and the physics step run exactly once a frame here, while Unity may run
            // them zero or several times in a frame.
            Scripts().ForEach(s => Send(s, "FixedUpdate"));
            Physics2D.Step();
            Scripts().ForEach(s => Send(s, "Update"));
            foreach (var i in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.owner) Send(i.owner, i.method);
            }
            foreach (var r in routines.Where(r => r.due <= Time.time).ToList())
            {
                routines.Remove(r);
                if (r.owner) Step(r.owner, r.routine);
            }
            Scripts().ForEach(s => Send(s, "LateUpdate"));
            if (sceneToLoad >= 0) LoadScene();
            destroying.ToList().ForEach(Kill);
            destroying.Clear();
            Input.NextFrame();
        }

        static void LoadScene()
        {
            objects.Where(o => !Root(o).kept).ToList().ForEach(Kill);
            activeScene = sceneToLoad;
            sceneToLoad = -1;
            int first = objects.Count;
            scenes[activeScene]();
            AwakeFrom(first);
        }

        /// <summary>Takes a prefab template out of the scene: it gets no updates, contacts or hits.</summary>
        public static GameObject Prefab(GameObject template)
        {
            objects.Remove(template);
            template.transform.children.ForEach(c => Prefab(c.gameObject));
            return template;
        }

        static GameObject Root(GameObject o) => o.transform.parent == null ? o : Root(o.transform.parent.gameObject);

        internal static List<MonoBehaviour> Scripts() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(s => s.enabled).ToList();

        /// <summary>Awake for the scripts of the objects made since the first'th, in creation order.</summary>
        internal static void AwakeFrom(int first) =>
            objects.Skip(first).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList().ForEach(s => Send(s, "Awake"));

        internal static void Send(MonoBehaviour s, string method, params object[] args)
        {
            try
            {
                s.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(s, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds w ? w.seconds : frameLength / 2)));
        }

        static void Kill(GameObject o)
        {
            if (o.destroyed) return;
            o.transform.children.ToList().ForEach(c => Kill(c.gameObject));
            o.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            objects.Remove(o);
            o.transform.parent = null;
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            // Components are copied field by field, so a copy's references into the source's
            // hierarchy still point at the source, unlike Unity, which points them at the copy; a
            // copied script that had started keeps started set and gets no Start.
            copy.components = source.components.Select(c => c.CopyTo(copy)).ToList();
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            copy.transform.parent = parent;
            source.transform.children.ForEach(c => Clone(c.gameObject, copy.transform));
            return copy;
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>False for null and for a destroyed object.</summary>
        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        /// <summary>Destroys a GameObject, or the GameObject of a component, at the end of the frame.</summary>
        public static void Destroy(Object o) => Engine.destroying.Add(o as GameObject ?? ((Component)o).gameObject);

        public static void DontDestroyOnLoad(Object o) => (o as GameObject ?? ((Component)o).gameObject).kept = true;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            int first = Engine.objects.Count;
            GameObject copy = Engine.Clone(source, null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.AwakeFrom(first);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        /// <summary>The components of type T on active scene objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true, kept;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable, which this stub never calls.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public bool CompareTag(string value) => tag == value;
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        /// <summary>Adding a RectTransform replaces the plain Transform, as on UI objects.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            if (c is Transform && components.Count > 0) components[0] = c;
            else components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string value) => gameObject.CompareTag(value);

        internal Component CopyTo(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Calls the named method, private ones too, after the delay in seconds.</summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        /// <summary>Runs to the first yield now, then a step a frame once its wait is over.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Positions add up along parents; scale and rotation are the object's own.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>The x axis; setting it turns the object about z.</summary>
        public Vector3 right
        {
            get => new Vector3((float)Math.Cos(rotation.z * Math.PI / 180), (float)Math.Sin(rotation.z * Math.PI / 180), 0);
            set => rotation = Quaternion.Euler(0, 0, (float)(Math.Atan2(value.y, value.x) * 180 / Math.PI));
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }

    /// <summary>A UI transform; its anchored position is its local position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time => frameCount * Engine.frameLength;
        /// <summary>The frame length, which is also the fixed physics step.</summary>
        public static float deltaTime => Engine.frameLength;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen, where Unity reports the real screen size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>One finger, which also drives mouse button 0 as on a phone.</summary>
    public static class Input
    {
        internal static TouchPhase? phase;
        static Vector2 position;

        /// <summary>Puts the finger down, moves or lifts it for the next frame.</summary>
        public static void SetFinger(TouchPhase touchPhase, Vector2 screenPoint)
        {
            phase = touchPhase;
            position = screenPoint;
        }

        internal static void NextFrame() => phase = phase == null || phase == TouchPhase.Ended ? null : TouchPhase.Stationary;

        public static int touchCount => phase == null ? 0 : 1;
        /// <summary>
        /// The index is ignored and fingerId is always 0; with no finger down, phase.Value throws
        /// InvalidOperationException.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = phase.Value, position = position };
        public static Touch[] touches => Enumerable.Range(0, touchCount).Select(GetTouch).ToArray();
        public static Vector3 mousePosition => position;
        public static bool GetMouseButton(int button) => phase != null && phase != TouchPhase.Ended;
        public static bool GetMouseButtonDown(int button) => phase == TouchPhase.Began;
        public static bool GetMouseButtonUp(int button) => phase == TouchPhase.Ended;
    }

    /// <summary>An orthographic camera over the screen's pixels.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        float unitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    /// <summary>Saved ints in a plain text file, key=value a line: PLAYERPREFS_FILE, else playerprefs.txt.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values;
        static string file => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";

        static Dictionary<string, int> saved => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => saved.ContainsKey(key);
        public static int GetInt(string key) => saved.TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            saved[key] = value;
            // Every SetInt rewrites the whole file at once, whereas Unity writes saved values on
            // PlayerPrefs.Save or on quitting.
            File.WriteAllLines(file, saved.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float value => (float)random.NextDouble();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + value * (max - min);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.x * v.x + v.y * v.y + v.z * v.z > 1);
                return v;
            }
        }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 0 ? this * (1 / magnitude) : zero;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    /// <summary>A turn about z only, in degrees.</summary>
    public struct Quaternion
    {
        internal float z;
        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// Only the z angle is kept and x and y turns are dropped, unlike Unity.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { z = z };
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        bool playing, paused;
        public bool isPlaying => playing && !paused;
        public void Play() { playing = true; paused = false; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
    }

    public static class AudioListener
    {
        /// <summary>Silences every sound.</summary>
        public static bool pause;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets isPlaying; no clip plays and it never stops by itself, unlike Unity, where
        /// isPlaying turns false when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets the flag and emits no particles, unlike Unity.
        /// </summary>
        public void Play() => isPlaying = true;
    }
}
