// Stand-in for the UnityEngine module of the Unity host, which can't be had here. It holds the
// members the program calls and what running them needs: a GameObject/Component/Transform tree,
// Awake/OnEnable/OnDisable/Start/Update called by name as Unity does, coroutines stepped once a
// frame, Instantiate, FindObjectsOfType, assets over bytes, audio clips kept in memory and key
// state that a host or test sets for a frame. It draws nothing and plays nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal bool destroyed;
        public string name;

        public int GetInstanceID() => instanceId;

        /// <summary>False for null and for a destroyed object, as in Unity.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        internal Object CloneShallow()
        {
            Object clone = (Object)MemberwiseClone();
            clone.instanceId = ++nextId;
            return clone;
        }

        /// <summary>
        /// In this stub destruction happens at once and calls neither OnDisable nor OnDestroy,
        /// unlike Unity, which defers it to the end of the frame and sends both.
        /// </summary>
        public static void Destroy(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            // A Transform falls through here and destroys its whole object and subtree, unlike
            // Unity, which refuses to destroy a Transform and logs an error.
            if (o is Component c && !(o is Transform)) { c.destroyed = true; go.components.Remove(c); return; }
            foreach (GameObject g in go.transform.Tree().Select(t => t.gameObject))
            {
                g.destroyed = true;
                g.components.ForEach(x => x.destroyed = true);
                PlayerLoop.objects.Remove(g);
            }
            go.transform.SetParent(null);
        }

        /// <summary>Clones the original's object with its children and components under the parent.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // worldPositionStays is ignored, and the clone keeps the original's name, unlike
            // Unity, which appends "(Clone)" to the root's name.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneTree(map);
            clone.transform.SetParent(parent);
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform))) { PlayerLoop.Remap(c, map); }
            foreach (Component c in map.Values.OfType<Component>()) { PlayerLoop.Added(c); }
            return (T)map[original];
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            PlayerLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            PlayerLoop.Added(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            transform.Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        /// <summary>Calls OnEnable or OnDisable on each behaviour whose active state changes.</summary>
        public void SetActive(bool value)
        {
            var before = transform.Tree().SelectMany(t => t.gameObject.components).OfType<Behaviour>().Select(b => (b, b.isActiveAndEnabled)).ToList();
            active = value;
            foreach (var (b, was) in before)
            {
                if (b.isActiveAndEnabled != was) { PlayerLoop.Call(b, was ? "OnDisable" : "OnEnable"); }
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name) { active = active };
            map[this] = clone;
            map[transform] = clone.transform;
            foreach (Component c in components.Skip(1))
            {
                Component copy = (Component)c.CloneShallow();
                copy.gameObject = clone;
                if (copy is MonoBehaviour behaviour) { behaviour.started = false; }
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.CloneTree(map).transform.SetParent(clone.transform);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                bool was = isActiveAndEnabled;
                isEnabled = value;
                if (was != isActiveAndEnabled) { PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine up to its first yield now, then one step each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            // Whatever the routine yields is ignored: each yield waits exactly one RunFrame,
            // unlike Unity, which honours the yielded instruction.
            if (routine.MoveNext()) { PlayerLoop.coroutines.Add(coroutine); }
            return coroutine;
        }
    }

    /// <summary>The host's frame loop: one call runs a frame, as the Unity player does.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static bool HasCoroutines => coroutines.Count > 0;

        /// <summary>Start (once) and Update on every active behaviour, then one step of each coroutine.</summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour b in objects.ToList().SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>())
            {
                if (!b.isActiveAndEnabled) { continue; }
                if (!b.started) { b.started = true; Call(b, "Start"); }
                Call(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy || !c.routine.MoveNext()) { coroutines.Remove(c); }
            }
            Input.keysDown.Clear();
        }

        internal static void Added(Component c)
        {
            // Awake runs here even when the object is inactive, unlike Unity, which holds it back
            // until the object is first active.
            Call(c, "Awake");
            if (c is Behaviour b && b.isActiveAndEnabled) { Call(c, "OnEnable"); }
        }

        /// <summary>Calls a message method by name, public or not, as Unity does.</summary>
        internal static void Call(Component c, string method)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try { m.Invoke(c, null); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    return;
                }
            }
        }

        /// <summary>References into the cloned tree point at the clones; events start with no runtime listeners.</summary>
        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out Object clone)) { f.SetValue(c, clone); }
                    else if (value is Events.UnityEventBase) { f.SetValue(c, Activator.CreateInstance(f.FieldType)); }
                }
            }
        }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>Stand-in only: the key counts as pressed until the end of the next frame run.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// dataPath and temporaryCachePath are folders beside this program, created on first read,
        /// not Unity's player data and cache folders.
        /// </summary>
        static string Folder(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string dataPath => Folder("Data");
        public static string temporaryCachePath => Folder("Temp");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>Nothing is drawn here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        /// <summary>An asset with no bytes holds no text, as an unassigned asset does.</summary>
        public TextAsset(byte[] bytes = null) { data = bytes; }

        public byte[] bytes => data;
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // stream is ignored, and the samples always sit in one array of samples times channels
            // floats.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples * channels, values.Length); return true; }
        public bool GetData(float[] values, int offsetSamples) { Array.Copy(data, offsetSamples * channels, values, 0, values.Length); return true; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Stand-in only: no device plays the clip, it is kept here.</summary>
        public AudioClip lastPlayedClip;

        public void PlayOneShot(AudioClip clip) => lastPlayedClip = clip;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }
}
