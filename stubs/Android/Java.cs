// Stand-in for the Java side of the Android host (Xamarin.Android's Java.Lang, Java.Interop and Android.Runtime
// JNI layer), only the members 001, 008 and 018 call. There is no Java VM: a "Java object" is an entry in a handle
// table that remembers its class name, the managed peer bound to it and the values its setters were given, so a
// binding class's getX/setX calls (008) read back what was set. Other Java methods do nothing. Java.IO.File and
// Java.Math.BigInteger work on the host's files and numbers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>A JNI argument: an int, or the handle of a Java object.</summary>
    public struct JValue
    {
        public JValue(int value) { Int = value; Object = IntPtr.Zero; }
        public JValue(IJavaObject value) { Int = 0; Object = value == null ? IntPtr.Zero : value.Handle; }
        public int Int { get; }
        public IntPtr Object { get; }
    }

    public static class JNINativeWrapper
    {
        /// <summary>The host wraps callbacks so a managed exception does not cross into Java; there is no Java here.</summary>
        public static Delegate CreateDelegate(Delegate dlg) { return dlg; }
    }

    /// <summary>The app's generated resource class calls this so library resource ids follow the app's; one assembly holds them all here.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public static unsafe class JNIEnv
    {
        class Peer
        {
            public string ClassName;
            public Java.Lang.Object Managed;
            public readonly Dictionary<string, JValue> Fields = new Dictionary<string, JValue>();
        }

        static readonly object gate = new object();
        static readonly Dictionary<IntPtr, Peer> peers = new Dictionary<IntPtr, Peer>();
        static readonly Dictionary<string, IntPtr> classes = new Dictionary<string, IntPtr>();
        static readonly List<string> methods = new List<string> { null };
        static long nextHandle;

        static IntPtr NewPeer(string className)
        {
            lock (gate)
            {
                var handle = new IntPtr(++nextHandle);
                peers[handle] = new Peer { ClassName = className };
                return handle;
            }
        }

        static Peer Get(IntPtr handle)
        {
            lock (gate)
            {
                Peer peer;
                if (!peers.TryGetValue(handle, out peer))
                    throw new ArgumentException("No Java object has the handle " + handle);
                return peer;
            }
        }

        internal static IntPtr Bind(IntPtr handle, Java.Lang.Object managed)
        {
            if (handle == IntPtr.Zero)
                handle = NewPeer(JavaName(managed.GetType()));
            Get(handle).Managed = managed;
            return handle;
        }

        internal static void Release(IntPtr handle)
        {
            lock (gate)
                peers.Remove(handle);
        }

        internal static object Managed(IntPtr handle)
        {
            lock (gate)
            {
                Peer peer;
                return handle != IntPtr.Zero && peers.TryGetValue(handle, out peer) ? peer.Managed : null;
            }
        }

        static string JavaName(Type type)
        {
            var register = type.GetCustomAttributes(typeof(RegisterAttribute), false).OfType<RegisterAttribute>().FirstOrDefault();
            return register != null ? register.Name : type.FullName.Replace('.', '/');
        }

        public static IntPtr FindClass(string name)
        {
            lock (gate)
            {
                IntPtr handle;
                if (!classes.TryGetValue(name, out handle))
                    classes[name] = handle = NewPeer(name);
                return handle;
            }
        }

        public static IntPtr FindClass(string name, ref IntPtr cached)
        {
            if (cached == IntPtr.Zero)
                cached = FindClass(name);
            return cached;
        }

        public static IntPtr GetObjectClass(IntPtr handle) { return FindClass(Get(handle).ClassName); }
        public static string GetClassNameFromInstance(IntPtr handle) { return Get(handle).ClassName.Replace('/', '.'); }
        /// <summary>
        /// This stub compares class names exactly, so an object of a subclass is not an instance of
        /// its superclass here; JNI IsInstanceOf also answers true for superclasses and implemented
        /// interfaces.
        /// </summary>
        public static bool IsInstanceOf(IntPtr handle, IntPtr classRef) { return Get(handle).ClassName == Get(classRef).ClassName; }
        /// <summary>
        /// Unlike JNI, where NewGlobalRef returns a separate global reference that needs its own
        /// DeleteGlobalRef, this stub gives back the same handle, and DeleteGlobalRef and
        /// DeleteLocalRef do nothing.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr handle) { return handle; }
        public static void DeleteGlobalRef(IntPtr handle) { }
        public static void DeleteLocalRef(IntPtr handle) { }
        public static IntPtr ToLocalJniHandle(IJavaObject value) { return value == null ? IntPtr.Zero : value.Handle; }

        /// <summary>A method id stands for the method's name.</summary>
        public static IntPtr GetMethodID(IntPtr classRef, string name, string signature)
        {
            lock (gate)
            {
                // The class and signature are ignored, so overloads and same-named methods of
                // different classes share one id here; in JNI a method id belongs to one class and
                // one signature.
                var index = methods.IndexOf(name);
                if (index < 0)
                {
                    methods.Add(name);
                    index = methods.Count - 1;
                }
                return new IntPtr(index);
            }
        }

        public static IntPtr GetStaticMethodID(IntPtr classRef, string name, string signature) { return GetMethodID(classRef, name, signature); }

        /// <summary>
        /// Only the class name is kept: the signature and arguments are ignored, and the matching
        /// FinishCreateInstance runs no Java constructor, unlike the host, where the constructor
        /// runs with those arguments.
        /// </summary>
        public static IntPtr StartCreateInstance(string className, string signature, params JValue[] args) { return NewPeer(className); }
        public static IntPtr StartCreateInstance(Type type, string signature, params JValue[] args) { return NewPeer(JavaName(type)); }
        public static IntPtr StartCreateInstance(Type type, string signature, JValue* args) { return NewPeer(JavaName(type)); }
        public static IntPtr StartCreateInstance(IntPtr classRef, IntPtr constructor, params JValue[] args) { return NewPeer(Get(classRef).ClassName); }
        public static IntPtr StartCreateInstance(IntPtr classRef, IntPtr constructor, JValue* args) { return NewPeer(Get(classRef).ClassName); }
        public static void FinishCreateInstance(IntPtr handle, string signature, params JValue[] args) { }
        public static void FinishCreateInstance(IntPtr handle, string signature, JValue* args) { }
        public static void FinishCreateInstance(IntPtr handle, IntPtr classRef, IntPtr constructor, params JValue[] args) { }
        public static void FinishCreateInstance(IntPtr handle, IntPtr classRef, IntPtr constructor, JValue* args) { }

        /// <summary>setX(value) keeps the value for getX(); other methods have no Java body to run.</summary>
        static JValue Call(IntPtr handle, IntPtr method, JValue* args)
        {
            string name;
            lock (gate)
                name = methods[(int)method];
            var fields = Get(handle).Fields;
            lock (fields)
            {
                JValue value;
                if (name.StartsWith("set") && args != null)
                    fields[name.Substring(3)] = args[0];
                else if (name.StartsWith("get") && fields.TryGetValue(name.Substring(3), out value))
                    return value;
                return default(JValue);
            }
        }

        public static void CallVoidMethod(IntPtr handle, IntPtr method) { Call(handle, method, null); }
        public static void CallVoidMethod(IntPtr handle, IntPtr method, JValue* args) { Call(handle, method, args); }
        public static void CallNonvirtualVoidMethod(IntPtr handle, IntPtr classRef, IntPtr method) { Call(handle, method, null); }
        public static void CallNonvirtualVoidMethod(IntPtr handle, IntPtr classRef, IntPtr method, JValue* args) { Call(handle, method, args); }
        public static int CallIntMethod(IntPtr handle, IntPtr method) { return Call(handle, method, null).Int; }
        public static int CallNonvirtualIntMethod(IntPtr handle, IntPtr classRef, IntPtr method) { return Call(handle, method, null).Int; }
        public static IntPtr CallObjectMethod(IntPtr handle, IntPtr method) { return Call(handle, method, null).Object; }
        public static IntPtr CallNonvirtualObjectMethod(IntPtr handle, IntPtr classRef, IntPtr method) { return Call(handle, method, null).Object; }
        /// <summary>A static Java method has no Java body here: it gives no object.</summary>
        public static IntPtr CallStaticObjectMethod(IntPtr classRef, IntPtr method, JValue* args) { return IntPtr.Zero; }
    }
}

namespace Java.Interop
{
    public static class TypeManager
    {
        static readonly Dictionary<string, Converter<string, Type>> packages = new Dictionary<string, Converter<string, Type>>();

        /// <summary>Keeps, per Java package, the function that maps its class names to managed types.</summary>
        public static void RegisterPackages(string[] packageNames, Converter<string, Type>[] lookups)
        {
            lock (packages)
                for (int i = 0; i < packageNames.Length; i++)
                    packages[packageNames[i]] = lookups[i];
        }

        /// <summary>The managed type for a Java class ("pkg/Name") from its package's registered lookup; null if none.</summary>
        internal static Type Lookup(string javaType)
        {
            Converter<string, Type> lookup;
            lock (packages)
                if (!packages.TryGetValue(javaType.Substring(0, System.Math.Max(0, javaType.LastIndexOf('/'))), out lookup))
                    return null;
            return lookup(javaType);
        }

        /// <summary>The managed name for a Java class from "java/name:Managed.Name" entries ('/' there marks a nested class).</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            var prefix = javaType + ":";
            var entry = mappings.FirstOrDefault(m => m.StartsWith(prefix, StringComparison.Ordinal));
            return entry == null ? null : entry.Substring(prefix.Length).Replace('/', '+');
        }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    [Register("java/lang/Object")]
    public class Object : IJavaObject
    {
        public Object() { SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer); }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
                SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass { get { return JNIEnv.FindClass("java/lang/Object"); } }
        protected virtual Type ThresholdType { get { return typeof(Object); } }

        /// <summary>Binds this object to a Java object (a new one for a zero handle).</summary>
        protected void SetHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = JNIEnv.Bind(handle, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            // This stub gives null when no managed object is bound to the handle, and null for a
            // managed type that is not a T; Xamarin.Android instead makes a new managed wrapper
            // for an unbound Java object.
            return JNIEnv.Managed(handle) as T;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            JNIEnv.Release(Handle);
        }
    }

    public interface ICharSequence : IJavaObject
    {
        ICharSequence SubSequenceFormatted(int start, int end);
    }

    [Register("java/lang/String")]
    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value) { this.value = value; }

        public ICharSequence SubSequenceFormatted(int start, int end) { return new String(value.Substring(start, end - start)); }

        public override string ToString() { return value; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        /// <summary>Makes a new empty file, prefix + a unique part + suffix, in the folder.</summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            // Unlike java.io.File.createTempFile, this stub accepts a prefix shorter than three
            // characters, where Java throws IllegalArgumentException. It also dereferences a null
            // directory, where Java falls back to the system's default temporary folder.
            var path = System.IO.Path.Combine(directory.AbsolutePath, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        readonly System.Numerics.BigInteger value;
        BigInteger(System.Numerics.BigInteger value) { this.value = value; }

        public static BigInteger ValueOf(long value) { return new BigInteger(value); }

        /// <summary>Two's complement, most significant byte first, in the fewest bytes.</summary>
        public byte[] ToByteArray()
        {
            var bytes = value.ToByteArray();
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
