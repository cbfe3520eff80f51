// Stand-in for the Unity engine, which can't be had here: the members the game's scripts call, and
// the engine's part that runs them (Awake, Start, Update, coroutines, InvokeRepeating, Instantiate,
// Destroy, SendMessage). The host drives it through Engine.Frame and Input.Press/Release and
// delivers contacts itself. No drawing, sound or physics beyond moving bodies by their velocity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side: one scene per process, run a frame at a time.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, float at, float rate)> invokes = new();
        internal static List<(GameObject target, float at)> destroys = new();
        internal static int frame;

        public static void NewScene()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            frame = 0;
            Time.time = 0f;
            Screen.orientation = ScreenOrientation.AutoRotation;
            Input.EndFrame();
        }

        public static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.position += body.velocity * Time.deltaTime;
            }
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.IsLive && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.IsLive))
            {
                Call(behaviour, "Update");
            }
            foreach (Coroutine routine in coroutines.ToList())
            {
                // Here only a stop or a destroyed owner ends a coroutine; Unity also stops an
                // object's coroutines when the object is deactivated.
                if (routine.stopped || routine.owner.gameObject.destroyed)
                    coroutines.Remove(routine);
                else if (frame >= routine.frame && Time.time >= routine.resumeAt)
                    Resume(routine);
            }
            for (int i = 0; i < invokes.Count; i++)
            {
                var invoke = invokes[i];
                if (invoke.owner.gameObject.destroyed || Time.time < invoke.at)
                    continue;
                invokes[i] = (invoke.owner, invoke.method, invoke.at + invoke.rate, invoke.rate);
                Call(invoke.owner, invoke.method);
            }
            foreach (var due in destroys.Where(d => Time.time >= d.at).ToList())
            {
                destroys.Remove(due);
                Object.Destroy(due.target);
            }
            Input.EndFrame();
        }

        internal static void Resume(Coroutine routine)
        {
            if (!routine.routine.MoveNext())
            {
                coroutines.Remove(routine);
                return;
            }
            routine.frame = frame + 1;
            // Any yield other than WaitForSeconds resumes on the next frame here; Unity waits for
            // a yielded coroutine or enumerator to finish.
            routine.resumeAt = routine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            if (!coroutines.Contains(routine))
                coroutines.Add(routine);
        }

        internal static void Call(object target, string method, params object[] args)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
                info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, info.GetParameters().Length == 0 ? null : args, null);
        }
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<object, object>();
            GameObject copy = original.Copy(null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.FieldType.IsValueType && field.GetValue(component) is object value && copies.TryGetValue(value, out object inCopy))
                            field.SetValue(component, inCopy);
                    }
                }
            }
            copy.transform.position = position;
            // The copy is always made active, even from an inactive original; Unity gives an
            // inactive copy of an inactive object.
            copy.SetActive(true);
            return copy;
        }

        public static void Destroy(GameObject target, float delay = 0f)
        {
            if (delay > 0f)
            {
                Engine.destroys.Add((target, Time.time + delay));
                return;
            }
            target.transform.parent = null;
            // The object is removed at once here; Unity destroys it at the end of the current
            // frame.
            target.Remove();
        }

        /// <summary>
        /// Empty here, since there is only one scene; Unity keeps the object alive across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.objects.Where(o => o.IsLive).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        internal List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool IsLive => !destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        // Awake for every behaviour that has become active and has not woken yet.
        void Wake()
        {
            if (!activeInHierarchy)
                return;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                Engine.Call(behaviour, "Awake");
            }
            foreach (Transform child in transform.children.ToList())
                child.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// A message that no behaviour takes is dropped silently here; by default, Unity's
        /// SendMessage logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(behaviour, methodName, value);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.objects.FirstOrDefault(o => o.IsLive && o.tag == tag);
        }

        internal GameObject Copy(Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(name) { tag = tag, layer = layer, activeSelf = parent != null && activeSelf };
            copies[this] = copy;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components)
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in transform.children)
                child.gameObject.Copy(copy.transform, copies);
            return copy;
        }

        internal void Remove()
        {
            destroyed = true;
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children)
                child.gameObject.Remove();
        }
    }

    public class Transform
    {
        public GameObject gameObject { get; internal set; }
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Only parent positions are added here; Unity also applies the parents' rotation and
            // scale.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) { return gameObject.tag == tag; }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }

        internal Component Clone() { return (Component)MemberwiseClone(); }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.Resume(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.stopped = true;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add((this, methodName, Time.time + time, repeatRate));
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal float resumeAt;
        internal bool stopped;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// Every frame advances time by this fixed step; Unity's deltaTime follows the real time
        /// each frame took.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        static bool pressed, released;

        public static bool GetMouseButtonDown(int button) { return button == 0 && pressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && released; }

        /// <summary>For the host: the touch goes down (or up) at this point during the next frame.</summary>
        public static void Press(Vector3 at) { mousePosition = at; pressed = true; }
        public static void Release(Vector3 at) { mousePosition = at; released = true; }

        internal static void EndFrame() { pressed = released = false; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();
        public static float value => (float)generator.NextDouble();
    }

    public struct LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            // Only these two names map, to fixed numbers; Unity takes layer numbers from the
            // project's settings.
            return layerName == "Block" ? 8 : layerName == "CantHitBlock" ? 9 : -1;
        }
    }

    public enum ScreenOrientation { AutoRotation, Portrait }

    public static class Screen
    {
        public static ScreenOrientation orientation;
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brick-breaker");

        /// <summary>The host may point it elsewhere; the folder is made when asked for.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.x, -v.y);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
        public static Vector2 operator *(float f, Vector2 v) => v * f;
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static float Distance(Vector2 a, Vector2 b) => Vector3.Distance(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static Vector3 Normalize(Vector3 v) => v.magnitude > 1e-5f ? v * (1f / v.magnitude) : new Vector3(0f, 0f);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
        {
            float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b));
            float range = max - Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
            V = max;
            S = max > 0f ? range / max : 0f;
            if (range == 0f)
                H = 0f;
            else if (max == rgb.r)
                H = (rgb.g - rgb.b) / range;
            else if (max == rgb.g)
                H = 2f + (rgb.b - rgb.r) / range;
            else
                H = 4f + (rgb.r - rgb.g) / range;
            H = (H / 6f + 1f) % 1f;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            float sector = H * 6f % 6f;
            int i = (int)sector;
            float f = sector - i, p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            switch (i)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }
    }

    public class Material
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play() { }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class SpriteRenderer : Component
    {
        Material ownMaterial;
        /// <summary>Each renderer makes its own material when first asked, as the engine does.</summary>
        public Material material => ownMaterial ??= new Material();
    }

    public class ParticleSystem : Component
    {
        Color startColor;
        public MainModule main => new MainModule { system = this };

        public struct MainModule
        {
            internal ParticleSystem system;
            public Color startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// The force is added to velocity as given here; Unity's default force mode scales it by
        /// the time step and divides it by mass.
        /// </summary>
        public void AddForce(Vector2 force) { velocity += force; }
    }

    public class Collider2D : Component { }

    public class Collision2D
    {
        public Collider2D collider { get; }
        public Collision2D(Collider2D collider) { this.collider = collider; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
