// A stand-in for the Unity engine, not the engine: only the members that the game's scripts, the
// example and the tests call, and a plain loop (Host) that runs frames, messages, coroutines and a
// box physics step. Sounds and animation triggers are printed to the console; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public enum KeyCode { Space, R }
    public enum Space { Self }
    public enum ForceMode { Acceleration }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Degrees, applied about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);

        static Quaternion Turn(float ax, float ay, float az, float degrees)
        {
            float s = (float)Math.Sin(degrees * Math.PI / 360);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(degrees * Math.PI / 360));
        }

        internal Quaternion inverse => new Quaternion(-x, -y, -z, w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * q.inverse;
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at 0.02 s every frame in this stub. Unity's deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => Host.step;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.keys.Contains(key);
        /// <summary>
        /// Only button 0 can read as pressed here. In Unity, buttons 1 and 2 report their own
        /// clicks.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Host.clicked;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object, its children and their components; references that led inside the
        /// original lead to their copies.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Copy(original, copies);
            foreach (var pair in copies.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    if (t == typeof(MonoBehaviour))
                        continue; // its fields are the loop's flags: a copy has not woken or started
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(pair.Value, Map(f.GetValue(pair.Key), copies));
                }
            }
            copy.transform.Attach(parent);
            Host.Wake();
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> copies)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, active = original.active };
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (Component c in original.components.Where(c => !(c is Transform)))
                copies[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in original.transform)
                Copy(child.gameObject, copies).transform.Attach(copy.transform);
            return copy;
        }

        static object Map(object value, Dictionary<object, object> copies)
        {
            if (value is Array array)
            {
                Array mapped = (Array)array.Clone();
                for (int i = 0; i < mapped.Length; i++)
                    mapped.SetValue(Map(array.GetValue(i), copies), i);
                return mapped;
            }
            return value != null && copies.TryGetValue(value, out object copy) ? copy : value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Waking wakes what became active; hiding ends the coroutines of what became inactive.</summary>
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent here, unlike Unity, which sends them to the scripts
            // of an object whose active state changes.
            active = value;
            if (value)
                Host.Wake();
            else
                Host.End(r => !r.owner.gameObject.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Host.components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Inactive children are searched too in this stub. Unity's parameterless
        /// GetComponentInChildren returns only components on active objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform)
            {
                if (found == null)
                    found = child.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    /// <summary>A world position is the parent's plus the local one; there is no scale.</summary>
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            // The parent's rotation does not turn the local position here. In Unity, a child's
            // world position is rotated and scaled by its parent.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.GetEnumerator();

        /// <summary>Keeps the world position and rotation.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Attach(newParent);
            position = p;
            rotation = r;
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        public void Translate(Vector3 translation, Space relativeTo) => position = position + rotation * translation;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

        public void StartCoroutine(IEnumerator routine)
        {
            Host.Routine r = new Host.Routine { owner = this, body = routine };
            Host.routines.Add(r);
            Host.Resume(r);
        }

        public void StopAllCoroutines() => Host.End(r => r.owner == this);
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.components.OfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera") && c.gameObject.activeInHierarchy);
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) => Console.WriteLine("animation: " + name);
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1, volume = 1;
        double end;

        public bool isPlaying => Host.time < end;

        public void PlayOneShot(AudioClip clip)
        {
            end = Math.Max(end, Host.time + clip.length);
            Console.WriteLine($"sound: {clip.name} (volume {volume}, pitch {pitch})");
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float angularDrag;
        internal Vector3 added;

        public void AddForce(Vector3 force, ForceMode mode) => added = added + force;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>Axis-aligned around the transform's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Overlaps(BoxCollider other)
        {
            Vector3 d = transform.position - other.transform.position, s = (size + other.size) * 0.5f;
            return Math.Abs(d.x) < s.x && Math.Abs(d.y) < s.y && Math.Abs(d.z) < s.z;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Moves each body by its velocity unless it would then overlap a solid box, where it stops;
        /// then sends OnTriggerEnter for each new overlap of a body's box with a trigger.
        /// </summary>
        internal static void Step()
        {
            List<BoxCollider> boxes = Host.components.OfType<BoxCollider>().Where(b => b.gameObject.activeInHierarchy).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in Host.components.OfType<Rigidbody>().Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                // No gravity is applied in this step: velocity changes only by what AddForce
                // added. In Unity, a Rigidbody with useGravity on, the default, is pulled by
                // Physics.gravity every step.
                body.velocity = body.velocity + body.added * Host.step;
                body.added = Vector3.zero;
                BoxCollider own = body.GetComponent<BoxCollider>();
                Vector3 from = body.transform.position;
                body.transform.position = from + body.velocity * Host.step;
                if (boxes.Any(b => b != own && !b.isTrigger && own.Overlaps(b)))
                {
                    // A blocked move is undone whole and all velocity is lost. Unity instead
                    // separates the bodies and keeps the motion along the contact.
                    body.transform.position = from;
                    body.velocity = Vector3.zero;
                }
                foreach (BoxCollider b in boxes.Where(b => b != own && (b.isTrigger || own.isTrigger) && own.Overlaps(b)))
                    now.Add((own, b));
            }
            // Only OnTriggerEnter is sent. Unity also sends OnTriggerStay and OnTriggerExit, and
            // OnCollision messages for solid contacts.
            foreach ((Collider a, Collider b) in now.Except(touching).ToList())
            {
                Host.Send(a.gameObject, "OnTriggerEnter", b);
                Host.Send(b.gameObject, "OnTriggerEnter", a);
            }
            now.RemoveWhere(p => !p.Item1.gameObject.activeInHierarchy || !p.Item2.gameObject.activeInHierarchy);
            touching = now;
        }

        internal static void Clear() => touching.Clear();
    }

    /// <summary>
    /// The host's loop: loads the scenes that the example registers and runs fixed 0.02 s frames
    /// with Unity's message order.
    /// </summary>
    public static class Host
    {
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        internal const float step = 0.02f;
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static bool clicked;
        static bool click, loading;
        static long frames;
        internal static int scene, pending = -1;

        internal static double time => frames * (double)step;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double wakeAt;
            public bool ended;
        }

        /// <summary>Drops every object of the scene before, builds the scene, then wakes it.</summary>
        public static void Load(int index)
        {
            End(r => true);
            components.Clear();
            Physics.Clear();
            scene = index;
            pending = -1;
            loading = true;
            Scenes[index]();
            loading = false;
            Wake();
        }

        public static void Press(KeyCode key) => pressed.Add(key);
        public static void Click() => click = true;

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / step); i++)
                Frame();
        }

        public static void Frame()
        {
            keys = pressed;
            pressed = new HashSet<KeyCode>();
            clicked = click;
            click = false;
            Each(b => !b.started, b => { b.started = true; b.Send("Start"); });
            Each(b => b.started, b => b.Send("FixedUpdate"));
            Physics.Step();
            Each(b => b.started, b => b.Send("Update"));
            foreach (Routine r in routines.ToList())
            {
                if (!r.ended && time + 1e-6 >= r.wakeAt)
                    Resume(r);
            }
            frames++;
            keys.Clear();
            clicked = false;
            if (pending >= 0)
                Load(pending);
        }

        static void Each(Func<MonoBehaviour, bool> when, Action<MonoBehaviour> send)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                if (b.enabled && b.gameObject.activeInHierarchy && when(b))
                    send(b);
            }
        }

        /// <summary>Awake, in the order the components were added, for each script first active.</summary>
        internal static void Wake()
        {
            for (int i = 0; !loading && i < components.Count; i++)
            {
                if (components[i] is MonoBehaviour b && !b.awoken && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    b.Send("Awake");
                }
            }
        }

        internal static void Send(GameObject target, string message, object arg)
        {
            foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList())
                b.Send(message, arg);
        }

        /// <summary>Runs the coroutine up to its next yield: null waits a frame, WaitForSeconds its time.</summary>
        internal static void Resume(Routine r)
        {
            if (!r.body.MoveNext())
                r.ended = true;
            else
                r.wakeAt = time + (r.body.Current is WaitForSeconds w ? w.seconds : step / 2);
            if (r.ended)
                routines.Remove(r);
        }

        internal static void End(Func<Routine, bool> which)
        {
            foreach (Routine r in routines.Where(which).ToList())
            {
                r.ended = true;
                routines.Remove(r);
            }
        }
    }
}
