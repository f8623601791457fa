// Stand-in for the Unity engine (UnityEngine, UnityEngine.AI): objects, hierarchy, components, coroutines on a ticked clock, layers and sphere physics. No renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using Il2CppInterop.Runtime.Injection;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }

        public virtual string name { get; set; }

        public static Il2CppArrayBase<T> FindObjectsOfType<T>() =>
            new Il2CppArrayBase<T>(GameObject.s_Scene.Where(go => go.InWorld).SelectMany(go => go.m_Components).OfType<T>().ToArray());

        public static void Destroy(Object obj)
        {
            // Destruction is immediate here and calls no OnDestroy, whereas Unity defers it to the
            // end of the frame and runs OnDestroy. A destroyed object also stays usable and never
            // compares equal to null, unlike in Unity.
            if (obj is Component component) { component.gameObject.m_Components.Remove(component); return; }
            if (obj is not GameObject go) return;
            go.transform.parent = null;
            foreach (var t in go.transform.AllChildren()) { GameObject.s_Scene.Remove(t.gameObject); MonoBehaviour.StopRoutines(t.gameObject); }
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Deep-copies the hierarchy; references inside the copy point at the copy's own objects, then Awake runs.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            var copies = new List<Component>();
            GameObject Copy(GameObject from, Transform to)
            {
                var go = new GameObject(from.name) { layer = from.layer };
                go.transform.parent = to;
                go.transform.localPosition = from.transform.localPosition;
                go.transform.localRotation = from.transform.localRotation;
                go.transform.localScale = from.transform.localScale;
                map[from] = go; map[from.transform] = go.transform;
                foreach (var c in from.m_Components.Where(c => c is not Transform))
                {
                    // Every instance field is copied, private and non-serialized ones included.
                    // Unity's Instantiate copies only serialized fields and leaves the rest at the
                    // values the class's constructor gives them.
                    var clone = (Component)c.MemberwiseClone();
                    clone.Rebind(go);
                    map[c] = clone; copies.Add(clone);
                }
                foreach (var child in from.transform.m_Children.ToList()) Copy(child.gameObject, go.transform);
                return go;
            }
            var root = Copy(source, parent);
            root.name = source.name + "(Clone)";
            foreach (var c in copies)
                for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(c);
                        if (value != null && map.TryGetValue(value, out var mapped)) f.SetValue(c, mapped);
                        else if (value is IReferenceField field) f.SetValue(c, field.CopyWith(v => v != null && map.TryGetValue(v, out var m) ? m : v));
                    }
            foreach (var c in copies) c.CallAwake();
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_Scene = new();
        internal static int s_Serial;
        internal readonly List<Component> m_Components = new();
        internal readonly int m_Serial = ++s_Serial;
        internal bool m_IsAsset;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Rebind(this);
            s_Scene.Add(this);
        }

        public int layer { get; set; }
        public Transform transform { get; }
        /// <summary>In the scene, not part of a loaded asset.</summary>
        internal bool InWorld => !transform.root.gameObject.m_IsAsset;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var ctor = type.GetConstructor(new[] { typeof(IntPtr) });
            var component = (Component)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(type, true));
            // The injector gives each Il2CppReferenceField of an injected type its storage.
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(IReferenceField).IsAssignableFrom(f.FieldType)) f.SetValue(component, Activator.CreateInstance(f.FieldType));
            component.Rebind(this);
            // As in Unity, Awake runs at once, but OnEnable and Start are never called in this
            // stub.
            component.CallAwake();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            // An Il2Cpp interface: a wrapper over the first component whose type implements it.
            if (typeof(Il2CppObjectBase).IsAssignableFrom(typeof(T)) && !typeof(Component).IsAssignableFrom(typeof(T)))
                foreach (var c in m_Components)
                    if (ClassInjector.Implements(c.GetType(), typeof(T))) return (T)Activator.CreateInstance(typeof(T), c.Pointer);
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public Il2CppArrayBase<T> GetComponentsInChildren<T>() =>
            new Il2CppArrayBase<T>(transform.AllChildren().SelectMany(t => t.gameObject.m_Components).OfType<T>().ToArray());

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity adds a MeshFilter, a MeshRenderer and a collider shaped like the primitive.
            // Here every primitive gets a bare Renderer and the same sphere Collider of radius
            // 0.5, whatever the type.
            var go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Rebind(GameObject go)
        {
            gameObject = go;
            go.m_Components.Add(this);
            // A fresh or copied component gets a pointer of its own.
            if (Pointer == IntPtr.Zero || Il2CppObjectBase.FromPointer(Pointer) != this) Register();
        }

        internal void CallAwake() =>
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Il2CppArrayBase<T> GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private sealed class Routine { public MonoBehaviour Owner; public System.Collections.IEnumerator Body; public float WakeAt; public int WakeFrame; }
        private static readonly List<Routine> s_Routines = new();
        internal static int s_Frame;

        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }

        public void StartCoroutine(Il2CppSystem.Collections.IEnumerator routine) => Run(this, routine.Inner);

        /// <summary>Runs to the first yield at once, as Unity does; the clock resumes it after.</summary>
        internal static void Run(MonoBehaviour owner, System.Collections.IEnumerator body)
        {
            var routine = new Routine { Owner = owner, Body = body };
            s_Routines.Add(routine);
            Step(routine);
        }

        private static void Step(Routine routine)
        {
            if (!routine.Body.MoveNext()) { s_Routines.Remove(routine); return; }
            // Only WaitForSeconds delays a routine. Any other yielded value resumes it on the next
            // frame, including a nested IEnumerator, a Coroutine or WaitForEndOfFrame. Unity
            // instead runs a yielded IEnumerator as a nested coroutine and waits for it to finish.
            routine.WakeAt = Time.time + (routine.Body.Current is WaitForSeconds wait ? wait.m_Seconds : 0f);
            routine.WakeFrame = s_Frame + 1;
        }

        internal static void StepAll()
        {
            foreach (var routine in s_Routines.ToList())
                if (s_Routines.Contains(routine) && routine.WakeFrame <= s_Frame && routine.WakeAt <= Time.time + 1e-4f) Step(routine);
        }

        internal static void StopRoutines(GameObject go) => s_Routines.RemoveAll(r => r.Owner != null && r.Owner.gameObject == go);
        internal static void StopEveryRoutine() => s_Routines.Clear();

        public void StopAllCoroutines() => s_Routines.RemoveAll(r => r.Owner == this);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// This is a fixed step of 0.1 s, whereas Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime { get; internal set; } = 0.1f;
    }

    public class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new();
        private Transform m_Parent;

        public Transform parent
        {
            get => m_Parent;
            // Only the child lists change, and localPosition, localRotation and localScale are
            // kept, so the object moves in the world with its new parent. Unity's parent setter
            // keeps the world position and adjusts the local values instead.
            set { m_Parent?.m_Children.Remove(this); m_Parent = value; value?.m_Children.Add(this); }
        }

        public Transform root => m_Parent == null ? this : m_Parent.root;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
        public Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        /// <summary>Walks child names along a slash-separated path.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
                if ((current = current?.m_Children.FirstOrDefault(c => c.name == part)) == null) return null;
            return current;
        }

        public Transform FindChild(string name) => Find(name);

        internal IEnumerable<Transform> AllChildren() => new[] { this }.Concat(m_Children.ToList().SelectMany(c => c.AllChildren()));
    }

    public class RectTransform : Transform { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public RenderTexture sprite { get; set; }
    }

    public class RenderTexture : Object { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>Every collider is a sphere of this radius around its object.</summary>
        public float radius { get; set; } = 0.5f;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    /// <summary>
    /// Velocity changes only through AddForce. Unlike Unity's physics, there is no gravity or
    /// simulation here, so a body never moves by itself.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force * (1f / mass);
    }

    public enum ForceMode { Impulse }

    public enum PrimitiveType { Sphere, Capsule, Cube }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        private static readonly bool[,] s_Ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) =>
            s_Ignored[layer1, layer2] = s_Ignored[layer2, layer1] = ignore;

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_Ignored[layer1, layer2];

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Il2CppReferenceArray<Collider> results, int layerMask)
        {
            var segment = point1 - point0;
            int count = 0;
            foreach (var c in Colliders(layerMask))
            {
                var center = c.transform.position;
                float t = segment.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(center - point0, segment) / segment.sqrMagnitude) : 0f;
                if ((center - (point0 + segment * t)).magnitude > radius + c.radius) continue;
                if (count < results.Length) results[count] = c;
                count++;
            }
            return Math.Min(count, results.Length);
        }

        /// <summary>The nearest collider whose sphere the ray meets within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in Colliders(layerMask))
            {
                var toCenter = c.transform.position - origin;
                float along = Vector3.Dot(toCenter, dir);
                float offSq = toCenter.sqrMagnitude - along * along;
                if (offSq > c.radius * c.radius) continue;
                float hit = along - (float)Math.Sqrt(c.radius * c.radius - offSq);
                // In this stub, a ray that starts inside a sphere whose centre lies ahead counts
                // as a hit at distance 0. Unity's Raycast does not detect colliders that contain
                // its origin.
                if (hit < 0) hit = along >= 0 ? 0 : -1;
                if (hit < 0 || hit > maxDistance || hit >= best) continue;
                best = hit;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] s_Names =
        {
            "Default", "PlayerSynced", "UI", "Default_NoGraph", "Default_BlockGraph", "EnemyDamagable", "EnemyDead", "Dynamic",
            "Debris", "ProjectileBlocker", "GlueGunProjectile",
        };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine($"[Error  :     Unity] {message}");
    }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) =>
            new(GameObject.s_Scene.SelectMany(go => go.m_Components.Cast<Object>().Prepend(go)).Where(o => type.m_Type.IsInstanceOfType(o)).ToArray());
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 down => new(0, -1, 0);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public void Normalize() => this = normalized;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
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

        /// <summary>The rotation whose forward is the given direction and whose up leans to upwards.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = forward.normalized;
            var r = Vector3.Cross(upwards, f).normalized;
            if (r.sqrMagnitude < 1e-6f) r = Vector3.Cross(new Vector3(1, 0, 0), f).normalized;
            var u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new(s / 4, (r.y + u.x) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new((r.y + u.x) / s, s / 4, (u.z + f.y) / s, (f.x - r.z) / s);
            }
            float s2 = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new((f.x + r.z) / s2, (u.z + f.y) / s2, s2 / 4, (r.y - u.x) / s2);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour { }
}
