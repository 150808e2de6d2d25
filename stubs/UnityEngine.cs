// Stand-in for the Unity engine (Il2Cpp flavour) that BONEWORKS runs on: a plain scene of objects,
// the frame loop that the host calls, and raycasts on sphere colliders. Only what the mod calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum HideFlags { None, DontUnloadUnusedAsset }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum ConfigurableJointMotion { Free, Limited }

    // The engine's side that the host drives: the scene, the frame loop and the sounds started.
    public static class Engine
    {
        internal const float deltaTime = 0.02f;
        public static readonly List<GameObject> scene = new List<GameObject>();
        public static readonly List<AudioSource> played = new List<AudioSource>();

        public static void StartPending() => Call(Live(scene), 2, "Start");
        public static void RunFrame()
        {
            StartPending();
            foreach (var behaviour in Live(scene).Where(b => b.gameObject.activeInHierarchy))
                Call(behaviour, "Update");
        }
        public static void UnloadScene()
        {
            foreach (var gameObject in scene.ToList())
                Object.Destroy(gameObject);
        }

        internal static List<MonoBehaviour> Live(IEnumerable<GameObject> objects) => objects
            .Where(o => scene.Contains(o) && o.activeInHierarchy).SelectMany(o => o._components.OfType<MonoBehaviour>()).ToList();
        internal static void Awake(GameObject root) => Call(Live(root.Tree()), 1, "Awake");
        static void Call(IEnumerable<MonoBehaviour> behaviours, int stage, string method)
        {
            foreach (var behaviour in behaviours.Where(b => b._stage < stage))
            {
                behaviour._stage = stage;
                Call(behaviour, method);
            }
        }
        internal static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
    }

    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        internal virtual bool destroyed => _destroyed;

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) && Dead(b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        public T Cast<T>() where T : Object => (T)this;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        /// <summary>
        /// Unlike Unity, which can also copy a Component, this stub casts the original to
        /// GameObject, so any other kind of original throws. It calls Awake, as Unity does, but
        /// never calls OnEnable.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = ((GameObject)(Object)original).Copy(parent);
            copy.name += "(Clone)";
            Engine.scene.AddRange(copy.Tree());
            Engine.Awake(copy);
            return (T)(Object)copy;
        }
        /// <summary>
        /// Unlike Unity, which marks the object destroyed and removes it at the end of the frame
        /// after calling OnDisable and OnDestroy, this stub removes it at once, calls neither
        /// method, and detaches a destroyed object from its parent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component._destroyed = true;
                component.gameObject._components.Remove(component);
            }
            else if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                foreach (var destroyed in gameObject.Tree())
                {
                    destroyed._destroyed = true;
                    Engine.scene.Remove(destroyed);
                }
            }
        }
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.scene
            .Where(o => o.activeInHierarchy).SelectMany(o => o._components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            Engine.scene.Add(this);
        }
        GameObject() { }

        public Transform transform => GetComponent<Transform>();
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unlike Unity, this stub calls OnDisable on behaviours that stop being live, but never
        /// calls OnEnable on those that become live.
        /// </summary>
        public void SetActive(bool value)
        {
            var before = Engine.Live(Tree());
            _active = value;
            foreach (var behaviour in before.Except(Engine.Live(Tree())))
                Engine.Call(behaviour, "OnDisable");
            Engine.Awake(this);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, type.GetConstructor(Type.EmptyTypes) == null ? new object[] { IntPtr.Zero } : null);
            component.gameObject = this;
            _components.Add(component);
            return component;
        }
        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform._children.SelectMany(c => c.gameObject.Tree()));
        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject { name = name, hideFlags = hideFlags, _active = _active };
            foreach (var component in _components)
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                copy._components.Add(clone);
            }
            copy.transform.SetParent(parent);
            foreach (var child in transform._children)
                child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool destroyed => _destroyed || gameObject._destroyed;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal int _stage;

        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) { }
    }

    public class Transform : Component
    {
        internal List<Transform> _children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public Vector3 position
        {
            get => parent == null ? _localPosition : parent.position + parent.rotation * _localPosition;
            set => _localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }
        public Quaternion rotation
        {
            get => parent == null ? _localRotation : parent.rotation * _localRotation;
            set => _localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        /// <summary>
        /// Unlike Unity, which also accepts a slash-separated path, this stub matches only the name
        /// of a direct child.
        /// </summary>
        public Transform Find(string name) => _children.FirstOrDefault(c => c.name == name);

        internal void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
        internal override Component Clone()
        {
            var clone = (Transform)base.Clone();
            clone._children = new List<Transform>();
            clone.parent = null;
            return clone;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            (this.x, this.y, this.z) = (x, y, z);
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        internal float magnitude => (float)Math.Sqrt(Dot(this, this));
        internal Vector3 normalized => this * (1f / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => $"({Text(x)}, {Text(y)}, {Text(z)})";
        static string Text(float v) => (Math.Round(v, 2) + 0.0).ToString("0.00", CultureInfo.InvariantCulture);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            (this.x, this.y, this.z, this.w) = (x, y, z, w);
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        // Turned about world up, then tilted: no roll.
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            double yaw = Math.Atan2(f.x, f.z) / 2, pitch = -Math.Asin(Math.Max(-1, Math.Min(1, f.y))) / 2;
            return new Quaternion(0, (float)Math.Sin(yaw), 0, (float)Math.Cos(yaw)) * new Quaternion((float)Math.Sin(pitch), 0, 0, (float)Math.Cos(pitch));
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
        public Rigidbody rigidbody;
    }

    public static class Physics
    {
        /// <summary>
        /// Unlike Unity, which tests every collider, this stub tests only active sphere colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float nearest = float.PositiveInfinity;
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>())
            {
                var center = sphere.transform.position;
                var toCenter = center - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                float squared = along * along - Vector3.Dot(toCenter, toCenter) + sphere.radius * sphere.radius;
                float distance = along - (float)Math.Sqrt(squared);
                if (squared < 0 || distance < 0 || distance >= nearest)
                    continue;
                nearest = distance;
                var point = ray.origin + ray.direction * distance;
                hit = new RaycastHit { point = point, normal = (point - center).normalized, collider = sphere, rigidbody = sphere.GetComponentInParent<Rigidbody>() };
            }
            return nearest < float.PositiveInfinity;
        }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// Unlike Unity, which gives a new sphere collider a radius of 0.5, this stub uses 0.1.
        /// </summary>
        public float radius = 0.1f;
    }

    // Unit mass; a frame lasts Engine.deltaTime.
    public class Rigidbody : Component
    {
        public Vector3 velocity;

        /// <summary>
        /// Unlike Unity, which applies forces at the next physics step, this stub changes velocity
        /// at once. Nothing in the stub ever moves the body by its velocity.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force * (mode == ForceMode.Force || mode == ForceMode.Acceleration ? Engine.deltaTime : 1f);
        }
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
    }

    public struct Color
    {
        /// <summary>
        /// Unlike Unity, where these colours are white, yellow and red, all three are left at their
        /// zero default in this stub.
        /// </summary>
        public static Color white, yellow, red;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public class AudioSource : Component
    {
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public void Play() => Engine.played.Add(this);
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    // Reads the placeholder bundle: one object a line, indented two spaces a level under its parent,
    // its components after a colon ("Name: Rigidbody SphereCollider").
    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromMemory(byte[] bytes)
        {
            var bundle = new AssetBundle();
            var parents = new List<Transform>();
            foreach (var line in Encoding.UTF8.GetString(bytes).Split('\n').Where(l => l.Trim() != ""))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                var words = line.Split(new[] { ' ', ':', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                var gameObject = new GameObject(words[0]);
                Engine.scene.Remove(gameObject);
                foreach (var type in words.Skip(1))
                    gameObject.AddComponent(typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == type));
                if (depth == 0)
                    bundle._assets[gameObject.name] = gameObject;
                else
                    gameObject.transform.SetParent(parents[depth - 1]);
                parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(gameObject.transform);
            }
            return bundle;
        }
        /// <summary>
        /// Unlike Unity, which returns null for a name that is not in the bundle, this stub throws
        /// KeyNotFoundException.
        /// </summary>
        public Object LoadAsset(string name) => _assets[name];
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public class UnityAction
    {
        internal Action _action;

        public static implicit operator UnityAction(Action action) => new UnityAction { _action = action };
    }

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke()
        {
            foreach (var listener in _listeners.ToList())
                listener._action();
        }
    }
}
