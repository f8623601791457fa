// Stand-in for Il2CppInterop and Il2CppSystem: pointers to wrapped objects, TryCast, the class injector, reference fields and arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static readonly Dictionary<IntPtr, Il2CppObjectBase> s_Objects = new();
        private static long s_NextPointer = 0x10000;

        public IntPtr Pointer { get; private set; }

        public Il2CppObjectBase() => Register();
        /// <summary>Wraps the object that lives at this pointer; a zero pointer waits for the injector.</summary>
        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        internal void Register()
        {
            Pointer = new IntPtr(s_NextPointer += 8);
            s_Objects[Pointer] = this;
        }

        public static Il2CppObjectBase FromPointer(IntPtr pointer) => s_Objects.TryGetValue(pointer, out var obj) ? obj : null;

        /// <summary>
        /// This is a plain managed cast in this stub: it gives null unless this wrapper object is
        /// already of type T. Il2CppInterop instead checks the class of the native object and
        /// returns a new wrapper of T over the same pointer.
        /// </summary>
        public T TryCast<T>() where T : class => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        private readonly T[] m_Items;
        public Il2CppArrayBase(T[] items) => m_Items = items;

        public int Count => m_Items.Length;
        public int Length => m_Items.Length;
        public T this[int index] { get => m_Items[index]; set => m_Items[index] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(long size) : base(new T[size]) { }
        public Il2CppReferenceArray(T[] items) : base(items) { }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Fields
{
    public interface IReferenceField
    {
        IReferenceField CopyWith(Func<object, object> map);
    }

    public class Il2CppReferenceField<T> : IReferenceField where T : class
    {
        public T Value { get; set; }
        public IReferenceField CopyWith(Func<object, object> map) => new Il2CppReferenceField<T> { Value = (T)map(Value) };
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public class RegisterTypeOptions
    {
        public Type[] Interfaces { get; set; }
    }

    public static class ClassInjector
    {
        // The game's own classes that implement an Il2Cpp interface, as the runtime knows them.
        private static readonly Dictionary<Type, Type[]> s_Registered = new() { [typeof(Dam_PlayerDamageLimb)] = new[] { typeof(IDamageable) } };

        public static void RegisterTypeInIl2Cpp<T>(RegisterTypeOptions options = null) where T : class =>
            s_Registered[typeof(T)] = options?.Interfaces ?? Type.EmptyTypes;

        public static bool IsTypeRegisteredInIl2Cpp(Type type) => s_Registered.ContainsKey(type);

        public static bool Implements(Type type, Type iface) =>
            s_Registered.TryGetValue(type, out var interfaces) && Array.IndexOf(interfaces, iface) >= 0;
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        private readonly string m_Text;
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
        private Object(string text) => m_Text = text;

        public static implicit operator Object(string text) => new(text);
        public override string ToString() => m_Text ?? base.ToString();
    }

    public class Type : Object
    {
        internal readonly System.Type m_Type;
        public Type(System.Type type) => m_Type = type;
    }

    public delegate void Action();
}

namespace Il2CppSystem.Collections
{
    public class IEnumerator : Il2CppSystem.Object
    {
        internal readonly System.Collections.IEnumerator Inner;
        public IEnumerator(System.Collections.IEnumerator inner) => Inner = inner;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}
