// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Tilemaps, UnityEngine.UI):
// only the members that the game's scripts call, under Unity's names, and a plain player loop (EngineLoop, the
// stand-in's own) that the example runs in Unity's place. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    /// <summary>
    /// As a record struct, == compares the floats exactly; Unity's Vector2 == treats vectors within
    /// a tiny distance as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 left => new(-1, 0);
        public static Vector2 right => new(1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public void Normalize() => this = normalized;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static float SignedAngle(Vector2 from, Vector2 to) =>
            MathF.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * 180 / MathF.PI;
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public record struct Vector3Int(int x, int y, int z)
    {
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public record struct BoundsInt(Vector3Int position, Vector3Int size)
    {
        public int x => position.x;
        public int y => position.y;
    }

    // Turns about one axis only, which is all the game asks of it.
    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360, sin = MathF.Sin(half);
            return new(axis.x * sin, axis.y * sin, axis.z * sin, MathF.Cos(half));
        }
        public Vector3 eulerAngles => new(0, 0, (MathF.Atan2(z, w) * 360 / MathF.PI + 360) % 360);
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color green => new(0, 1, 0, 1);
        public static Color yellow => new(1, 0.92f, 0.016f, 1);
        public static Color blue => new(0, 0, 1, 1);
        public static Color cyan => new(0, 1, 1, 1);
        public static Color black => new(0, 0, 0, 1);
        public static Color magenta => new(1, 0, 1, 1);
        public static Color white => new(1, 1, 1, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f, 1);
    }

    public struct LayerMask { }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Random
    {
        private static System.Random generator = new();
        /// <summary>
        /// System.Random is used, so one seed gives other numbers than Unity's generator, and a
        /// world seeded here differs from Unity's.
        /// </summary>
        public static void InitState(int seed) => generator = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
        public static float value => (float)generator.NextDouble();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed step: every frame counts as 0.02 seconds, where Unity's deltaTime is the
        /// measured frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);

        private static void Write(object message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
            Application.Log($"{message}", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// Only raises quitting, at once, and returns; nothing stops the process, whereas Unity
        /// closes the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
        internal static void Log(string condition, LogType type) => logMessageReceived?.Invoke(condition, "", type);
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new();
        public static string GetString(string key, string defaultValue) => values.GetValueOrDefault(key, defaultValue);
        public static void SetString(string key, string value) => values[key] = value;
        /// <summary>
        /// Values live in memory only and Save does nothing, so nothing outlasts the process; Unity
        /// writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    public enum KeyCode { Escape, UpArrow, DownArrow, RightArrow, LeftArrow, W, A, S, D }

    public static class Input
    {
        // The stand-in's own: the keys that the example holds, and a setter for the mouse.
        public static readonly HashSet<KeyCode> held = new();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// The axes are fixed here: any name but Horizontal reads the vertical keys; Unity reads
        /// axes from the Input Manager and throws for a name not set up there.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal"
            ? Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A)
            : Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
        private static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) =>
            (GetKey(plus) || GetKey(plus2) ? 1 : 0) - (GetKey(minus) || GetKey(minus2) ? 1 : 0);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, (position, rotation));

        // Copies the object with its children and components; references inside the copy point at the copy's parts.
        private static T Instantiate<T>(T original, (Vector3, Quaternion)? place) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original as GameObject ?? (original as Component).gameObject, null, map);
            foreach (Component component in map.Values.OfType<Component>())
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object part && map.TryGetValue(part, out Object own))
                            field.SetValue(component, own);
            if (place != null) (copy.transform.position, copy.transform.rotation) = place.Value;
            // The copy is made active whatever the original's state, so its Awake runs now;
            // Unity's Instantiate keeps the original's active state.
            copy.SetActive(true);
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, activeSelf = parent != null && source.activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
            {
                // A shallow copy: lists and other references that are not Objects are shared by
                // the original and its copies, where Unity gives each clone its own serialized
                // fields.
                var own = (Component)component.MemberwiseClone();
                own.gameObject = copy;
                if (own is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
                copy.components.Add(own);
                map[component] = own;
            }
            foreach (Transform child in source.transform.children) Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool kept;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            SceneManager.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false)) EngineLoop.Awake(behaviour);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour) EngineLoop.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive) => includeInactive || activeInHierarchy
            ? transform.children.SelectMany(c => c.gameObject.Tree(includeInactive)).Prepend(this)
            : Enumerable.Empty<GameObject>();

        public static GameObject Find(string name) => SceneManager.roots.SelectMany(g => g.Tree(false)).FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(routine);
    }

    // Positions add up along the parents; rotation and scale stay the object's own.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new(1, 1, 1);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            if (parent == null) SceneManager.roots.Remove(gameObject); else parent.children.Remove(this);
            parent = newParent;
            if (parent == null) SceneManager.roots.Add(gameObject); else parent.children.Add(this);
            position = world;
        }

        /// <summary>
        /// Only a direct child with that exact name; Unity's Find also follows paths such as a/b.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public void Translate(Vector3 translation) => position += translation;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool Overlaps(Vector2 point, float radius) => false;
    }

    public static class Physics2D
    {
        private static int frame = -1;
        private static Collider2D[] colliders;

        // The scene's colliders are gathered once a frame, as a physics step does.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            if (frame != Time.frameCount) colliders = SceneManager.roots.ToArray().SelectMany(g => g.GetComponentsInChildren<Collider2D>(false)).ToArray();
            frame = Time.frameCount;
            return colliders.Where(c => c.Overlaps(point, radius)).ToArray();
        }
    }

    public class Animator : Behaviour
    {
        // Made on first use, so that copies of a prefab never share it.
        private Dictionary<string, bool> parameters;
        public void SetBool(string name, bool value) => (parameters ??= new())[name] = value;
        public bool GetBool(string name) => parameters?.GetValueOrDefault(name) ?? false;
        /// <summary>
        /// A trigger is kept as a bool that stays true until set false; Unity clears a trigger once
        /// a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
    }

    public class Camera : Behaviour
    {
        // A plain fixed mapping: the screen's centre (960, 540) is the camera's position, 100 pixels a unit.
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            transform.position + new Vector3((position.x - 960) / 100, (position.y - 540) / 100, position.z);
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal float resumeAt;
        internal int frame;
    }

    /// <summary>
    /// The stand-in's own player loop. Each frame: Start for the scripts that have not started, FixedUpdate, the
    /// physics step, Update, then the coroutines. Messages are the scripts' own methods, found by name.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Component[] live = SceneManager.roots.ToArray().SelectMany(g => g.GetComponentsInChildren<Component>(false)).ToArray();
            foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Send(live, "FixedUpdate");
            // Bodies move by velocity alone: no collider stops them, unlike Unity's physics step.
            foreach (Rigidbody2D body in live.OfType<Rigidbody2D>())
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
            Send(live, "Update");
            // A coroutine belongs to no object: it keeps running after its script's object is
            // deactivated or its scene unloaded, which in Unity stops it.
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (coroutine.frame < Time.frameCount && Time.time >= coroutine.resumeAt) Step(coroutine);
        }

        // Forgets every object, coroutine and held key, as a fresh start of the program does.
        public static void Reset()
        {
            SceneManager.roots.Clear();
            coroutines.Clear();
            Input.held.Clear();
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || !behaviour.gameObject.activeInHierarchy) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Any yielded value but WaitForSeconds, a yielded Coroutine included, resumes next frame;
        /// Unity waits for that coroutine to finish.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            coroutine.frame = Time.frameCount;
            if (!coroutine.routine.MoveNext()) coroutines.Remove(coroutine);
            else coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        private static void Send(Component[] live, string message)
        {
            foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour>())
                if (behaviour.gameObject.activeInHierarchy) Send(behaviour, message);
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[(type, message)] = method;
            }
            // A script's exception leaves Frame and skips the rest of the frame; Unity logs it and
            // goes on with the other scripts.
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        /// <summary>
        /// Kept objects are included, since all roots share one list; Unity moves DontDestroyOnLoad
        /// objects into a scene of their own.
        /// </summary>
        public GameObject[] GetRootGameObjects() => SceneManager.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> roots = new();
        private static Scene active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;

        // Every root object goes but those kept by DontDestroyOnLoad; sceneLoaded builds the new scene.
        public static void LoadScene(string sceneName)
        {
            // The switch happens within the call, and dropped objects get no OnDestroy; Unity
            // finishes LoadScene only in the next frame.
            roots.RemoveAll(g => !g.kept);
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : Object { }

    // A blank placeholder tile: it has a name and draws nothing.
    public class Tile : TileBase { }

    // One unit a cell, the grid at the world's origin.
    public class Tilemap : Behaviour
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position); else tiles[position] = tile;
        }

        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);
        public Vector3Int WorldToCell(Vector3 position) => new((int)MathF.Floor(position.x), (int)MathF.Floor(position.y), 0);
        public Vector3 GetCellCenterWorld(Vector3Int position) => new(position.x + 0.5f, position.y + 0.5f, 0);

        public TileBase[] GetTilesBlock(BoundsInt bounds) => (from y in Enumerable.Range(bounds.y, bounds.size.y)
            from x in Enumerable.Range(bounds.x, bounds.size.x) select GetTile(new Vector3Int(x, y, 0))).ToArray();

        // The filled area.
        public BoundsInt cellBounds
        {
            // Always the tight box around the tiles set now; Unity's cellBounds does not shrink
            // when tiles are removed until CompressBounds is called.
            get
            {
                if (tiles.Count == 0) return default;
                int x = tiles.Keys.Min(p => p.x), y = tiles.Keys.Min(p => p.y);
                return new(new(x, y, 0), new(tiles.Keys.Max(p => p.x) - x + 1, tiles.Keys.Max(p => p.y) - y + 1, 1));
            }
        }
    }

    // Collides where its tilemap holds a tile.
    public class TilemapCollider2D : Collider2D
    {
        internal override bool Overlaps(Vector2 point, float radius)
        {
            Tilemap tilemap = GetComponent<Tilemap>();
            for (int x = (int)MathF.Floor(point.x - radius); x <= (int)MathF.Floor(point.x + radius); x++)
                for (int y = (int)MathF.Floor(point.y - radius); y <= (int)MathF.Floor(point.y + radius); y++)
                    if (tilemap.GetTile(new Vector3Int(x, y, 0)) != null
                        && (point - new Vector2(Math.Clamp(point.x, x, x + 1), Math.Clamp(point.y, y, y + 1))).magnitude <= radius)
                        return true;
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }
}
