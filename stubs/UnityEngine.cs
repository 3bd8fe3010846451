// Stand-in for the Unity engine (not the engine): only the members that the game's scripts, the
// example host and the tests call, and a small player loop through which the host plays the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        /// <summary>False for null and for a destroyed object, as Unity's check is.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>Copies a GameObject with its children and components.</summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)((GameObject)(Object)original).Clone();

        /// <summary>Unity destroys at the end of the frame; the stand-in does it at once.</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            // Only a GameObject is accepted here; destroying a component throws an
            // InvalidCastException, whereas Unity removes just that component.
            var go = (GameObject)obj;
            if (go.destroyed) return;
            go.transform.SetParent(null);
            foreach (var g in go.transform.Tree().ToList())
            {
                foreach (var c in g.components)
                {
                    if (c is MonoBehaviour b && PlayerLoop.behaviours.Remove(b) && b.awake) b.Send("OnDestroy");
                    c.destroyed = true;
                }
                g.destroyed = true;
                PlayerLoop.objects.Remove(g);
            }
        }

        /// <summary>There is one scene, so nothing is unloaded.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>
        /// Any string can be assigned here, unlike Unity, which throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, new RectTransform()) { }

        GameObject(string name, RectTransform transform)
        {
            this.name = name;
            Attach(transform);
            PlayerLoop.objects.Add(this);
        }

        /// <summary>UI objects carry a RectTransform, as every object here does.</summary>
        public RectTransform transform => (RectTransform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        /// <summary>Adds first each [RequireComponent] type that the object lacks, as Unity does.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType)) AddComponent(r.type);
            // A new MonoBehaviour is only queued here, and its Awake waits for the next Frame,
            // whereas Unity runs Awake inside AddComponent on an active object.
            return Attach((Component)Activator.CreateInstance(type));
        }

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) PlayerLoop.behaviours.Add(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>In hierarchy order, self first; inactive objects are included.</summary>
        public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal GameObject Clone()
        {
            var copy = new GameObject(name, (RectTransform)transform.Copy()) { tag = tag, active = active };
            foreach (var c in components.Skip(1)) copy.Attach(c.Copy());
            foreach (var child in transform.children) child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public RectTransform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started;

        /// <summary>Runs the routine to its first yield; the player loop resumes it.</summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Resume(this, routine);

        internal override Component Copy()
        {
            var b = (MonoBehaviour)base.Copy();
            b.awake = b.started = false;
            return b;
        }

        /// <summary>Calls an engine message (a method of the script, private or not) by name, as Unity does.</summary>
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                args.Select(a => a.GetType()).ToArray(), null)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal IEnumerable<GameObject> Tree() => children.SelectMany(c => c.Tree()).Prepend(gameObject);

        internal override Component Copy()
        {
            var t = (Transform)base.Copy();
            t.children = new List<Transform>();
            t.parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public override string ToString() => this == black ? "black" : this == white ? "white" : $"RGBA({r}, {g}, {b}, {a})";
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) => Console.WriteLine($"sound: {clip.name} at volume {volumeScale}");
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>From min up to, but not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public enum KeyCode { Space, D, J, L, S, T, Escape }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => PlayerLoop.keys.Contains(key);
        /// <summary>
        /// GetKey and GetKeyDown are the same here, true only in the frame after Press; in Unity,
        /// GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.keys.Contains(key);
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ToyController");
        public static bool isEditor { get; set; }
        /// <summary>Set by Quit; the host then ends the program.</summary>
        public static bool quitRequested { get; internal set; }
        public static void OpenURL(string url) => Console.WriteLine("open URL: " + url);
        public static void Quit() => quitRequested = true;
    }

    /// <summary>Kept in a JSON file under persistentDataPath, so values last from run to run.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, int> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Load().TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs));
        }
    }

    /// <summary>Hands on to Newtonsoft.Json, which writes public fields as JsonUtility does.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    /// <summary>
    /// What Unity does around the scripts, for the host: frames, focus, keys and the end of the program.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame, float until)> waiting = new();
        static int frameCount;

        static List<MonoBehaviour> Active() => behaviours.Where(b => b.gameObject.activeInHierarchy).ToList();

        /// <summary>One frame: Awake, Start, Update, then the coroutines whose wait is over.</summary>
        public static void Frame(float deltaTime = 0.1f)
        {
            frameCount++;
            Time.time += deltaTime;
            Time.deltaTime = deltaTime;
            foreach (var b in Active()) if (b && !b.awake) { b.awake = true; b.Send("Awake"); }
            foreach (var b in Active()) if (b && b.enabled && !b.started) { b.started = true; b.Send("Start"); }
            foreach (var b in Active()) if (b && b.enabled) b.Send("Update");
            keys.Clear();
            foreach (var w in waiting.ToList())
            {
                if (w.frame == frameCount || Time.time + 1e-4f < w.until) continue;
                waiting.Remove(w);
                // A routine resumes as long as its owner is not destroyed, even while the owner's
                // object is inactive; Unity stops the coroutines of a deactivated object.
                if (w.owner) Resume(w.owner, w.routine);
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((owner, routine, frameCount, routine.Current is WaitForSeconds s ? Time.time + s.seconds : 0));
        }

        /// <summary>Holds the key down for the next frame.</summary>
        public static void Press(KeyCode key) => keys.Add(key);

        public static void Focus(bool hasFocus)
        {
            foreach (var b in behaviours.Where(b => b.awake).ToList()) b.Send("OnApplicationFocus", hasFocus);
        }

        /// <summary>Ends the program: destroys every object, then starts the loop afresh.</summary>
        public static void Shutdown()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(go);
            waiting.Clear();
            keys.Clear();
            Time.time = 0;
            Application.quitRequested = false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Only here so that the scripts' using finds the namespace.</summary>
    public static class SceneManager { }
}
