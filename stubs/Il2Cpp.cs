// Stand-in for Il2CppInterop's wrappers and the Il2CppSystem types the plug-in uses: every wrapped
// object has a native Pointer and casts with TryCast; the collections are the managed ones.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long lastPointer;
        public IntPtr Pointer { get; }
        public Il2CppObjectBase() : this(IntPtr.Zero) { }
        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer != IntPtr.Zero ? pointer : new IntPtr(Interlocked.Increment(ref lastPointer));
        }
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
    }
}

namespace Il2CppSystem
{
    public class Type
    {
        public System.Type Managed { get; }
        public Type(System.Type managed) { Managed = managed; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull { }
    public class HashSet<T> : System.Collections.Generic.HashSet<T> { }
}
