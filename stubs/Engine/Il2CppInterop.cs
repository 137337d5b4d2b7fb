// Stand-in for Il2CppInterop, the layer that wraps the game's native objects. Here the "native"
// object is the managed one: a Pointer is a handle into a table of live objects, and a class
// pointer a handle into a table of types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static readonly Dictionary<IntPtr, Il2CppObjectBase> natives = new Dictionary<IntPtr, Il2CppObjectBase>();
        static long nextHandle;

        public IntPtr Pointer { get; private set; }

        protected Il2CppObjectBase()
        {
            Bind();
        }

        // A wrapper built from a pointer shares the native object it points at.
        protected Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        // Gives a copy its own native object.
        protected void Bind()
        {
            Pointer = new IntPtr(++nextHandle);
            natives[Pointer] = this;
        }

        public T TryCast<T>() where T : Il2CppObjectBase
        {
            return Native(Pointer) as T;
        }

        internal static Il2CppObjectBase Native(IntPtr pointer)
        {
            Il2CppObjectBase o;
            return natives.TryGetValue(pointer, out o) ? o : null;
        }

        internal static void ClearNatives()
        {
            natives.Clear();
        }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class IL2CPP
    {
        static readonly List<Type> classes = new List<Type>();
        static readonly List<IntPtr> names = new List<IntPtr>();
        static readonly List<IntPtr> namespaces = new List<IntPtr>();

        public static IntPtr il2cpp_object_get_class(IntPtr obj)
        {
            Type t = Il2CppObjectBase.Native(obj).GetType();
            int i = classes.IndexOf(t);
            if (i < 0)
            {
                // The interop layer puts game classes under "Il2Cpp"; the native class has no prefix.
                string ns = t.Namespace ?? "";
                if (ns.StartsWith("Il2Cpp")) ns = ns.Substring("Il2Cpp".Length);
                classes.Add(t);
                names.Add(Marshal.StringToHGlobalAnsi(t.Name));
                namespaces.Add(Marshal.StringToHGlobalAnsi(ns));
                i = classes.Count - 1;
            }
            return new IntPtr(i + 1);
        }

        public static IntPtr il2cpp_class_get_name(IntPtr klass)
        {
            return names[(int)klass - 1];
        }

        public static IntPtr il2cpp_class_get_namespace(IntPtr klass)
        {
            return namespaces[(int)klass - 1];
        }
    }

    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(Type type)
        {
            return new Il2CppSystem.Type(type);
        }
    }
}

namespace Il2CppSystem
{
    public class Type
    {
        public System.Type Managed { get; }

        public Type(System.Type managed)
        {
            Managed = managed;
        }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        readonly T[] items;

        public Il2CppArrayBase(T[] items)
        {
            this.items = items;
        }

        public int Length { get { return items.Length; } }
        public T this[int index] { get { return items[index]; } }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : Il2CppObjectBase
    {
        public Il2CppReferenceArray(T[] items) : base(items) { }
    }
}
