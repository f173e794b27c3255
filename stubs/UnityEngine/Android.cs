// A stand-in of the Android device (JNI and Java objects) for this project, not the real engine: no Java runs.
// Every call is recorded in AndroidDevice.Calls and answered from AndroidDevice.Answers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
#pragma warning disable CS8981 // Unity's own lower-case name.
    /// <summary>
    /// Unity's jvalue overlays all its fields at one offset and also has b, c, s, j, f and d; this
    /// one keeps only l, i and z, as separate fields.
    /// </summary>
    public struct jvalue
    {
        public IntPtr l;
        public int i;
        public bool z;
    }
#pragma warning restore CS8981

    public record AndroidCall(string Class, string Method, string Signature, object[] Args);

    public static class AndroidDevice
    {
        private record JavaMethod(string Class, string Name, string Signature);

        private static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, IntPtr> classes = new Dictionary<string, IntPtr>();
        private static long nextHandle = 0x1000;

        public static List<AndroidCall> Calls = new List<AndroidCall>();

        // Keyed "<class>.<method>" as the code names the class; a Func<object> is called each time.
        public static Dictionary<string, object> Answers = new Dictionary<string, object>();

        public static void Reset()
        {
            Calls.Clear();
            Answers.Clear();
        }

        // Plays the device sending a message to a GameObject by its name.
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null)
            {
                Debug.LogError("UnitySendMessage: no GameObject named " + objectName);
                return;
            }
            target.SendMessage(methodName, message);
        }

        internal static IntPtr NewHandle(object target)
        {
            IntPtr handle = new IntPtr(nextHandle++);
            handles[handle] = target;
            return handle;
        }

        internal static IntPtr ClassHandle(string name)
        {
            if (!classes.TryGetValue(name, out IntPtr handle))
            {
                handle = classes[name] = NewHandle(name);
            }
            return handle;
        }

        internal static IntPtr MethodHandle(IntPtr clazz, string name, string signature) => NewHandle(new JavaMethod((string)handles[clazz], name, signature));

        // Records and prints a call to a method found by GetStaticMethodID, then answers it.
        internal static T CallJni<T>(IntPtr methodID, jvalue[] args)
        {
            JavaMethod method = (JavaMethod)handles[methodID];
            string kinds = ParameterKinds(method.Signature);
            object[] shown = new object[args?.Length ?? 0];
            for (int n = 0; n < shown.Length; n++)
            {
                char kind = n < kinds.Length ? kinds[n] : (args[n].l != IntPtr.Zero ? 'L' : 'I');
                shown[n] = kind == 'L' ? Show(args[n].l) : kind == 'Z' ? args[n].z : (object)args[n].i;
            }
            return Record<T>(method.Class, method.Name, method.Signature, shown);
        }

        internal static T Record<T>(string className, string method, string signature, object[] args)
        {
            Calls.Add(new AndroidCall(className, method, signature, args));
            string text = string.Join(", ", args.Select(a => a ?? "null"));
            Debug.Log("DEVICE: " + className + "." + method + (signature == null ? "" : " " + signature) + " [" + text + "]");
            if (!Answers.TryGetValue(className + "." + method, out object answer))
            {
                return default;
            }
            if (answer is Func<object> next)
            {
                answer = next();
            }
            return answer is T value ? value : answer == null ? default : (T)Convert.ChangeType(answer, typeof(T));
        }

        internal static object Show(object arg)
        {
            if (arg is IntPtr handle)
            {
                return handle == IntPtr.Zero ? null : handles.TryGetValue(handle, out object target) ? Show(target) : handle;
            }
            if (arg is AndroidJavaObject javaObject)
            {
                return javaObject.className == "java.lang.String" ? javaObject.text : javaObject.className;
            }
            return arg;
        }

        // One letter per parameter of a JNI signature, "L" for objects and arrays: "(ILjava/lang/String;Z)V" gives "ILZ".
        private static string ParameterKinds(string signature)
        {
            string kinds = "";
            int i = signature == null ? -1 : signature.IndexOf('(');
            if (i < 0)
            {
                return kinds;
            }
            for (i++; i < signature.Length && signature[i] != ')'; i++)
            {
                int start = i;
                while (signature[i] == '[')
                {
                    i++;
                }
                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }
                kinds += signature[start] == '[' ? 'L' : signature[start];
            }
            return kinds;
        }
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// Any name gets a handle here, cached per name, whereas JNI's FindClass gives a null
        /// reference for a class it cannot find.
        /// </summary>
        public static IntPtr FindClass(string name) => AndroidDevice.ClassHandle(name);
        /// <summary>
        /// Never fails and makes a new handle on every call, whereas JNI gives a null id for an
        /// unknown method.
        /// </summary>
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) => AndroidDevice.MethodHandle(clazz, name, sig);
        /// <summary>
        /// No Java runs: each call is only recorded and answered from Answers, or with the type's
        /// default.
        /// </summary>
        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => AndroidDevice.CallJni<object>(methodID, args);
        public static int CallStaticIntMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => AndroidDevice.CallJni<int>(methodID, args);
        public static bool CallStaticBooleanMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => AndroidDevice.CallJni<bool>(methodID, args);
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => AndroidDevice.CallJni<string>(methodID, args);
        public static void DeleteLocalRef(IntPtr obj) => AndroidDevice.Record<object>("JNI", "DeleteLocalRef", null, new[] { AndroidDevice.Show(obj) });
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly string text;
        private IntPtr handle;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            text = className == "java.lang.String" && args?.Length > 0 ? args[0] as string : null;
            AndroidDevice.Record<object>(className, "<init>", null, Shown(args));
        }

        private protected AndroidJavaObject(string className, bool unused) => this.className = className;

        public IntPtr GetRawObject()
        {
            if (handle == IntPtr.Zero)
            {
                handle = AndroidDevice.NewHandle(this);
            }
            return handle;
        }

        public void Call(string methodName, params object[] args) => AndroidDevice.Record<object>(className, methodName, null, Shown(args));
        /// <summary>
        /// Empty here, while Unity's Dispose releases the Java reference that the object holds.
        /// </summary>
        public void Dispose() { }
        private protected static object[] Shown(object[] args) => (args ?? new object[0]).Select(AndroidDevice.Show).ToArray();
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) { }
        public void CallStatic(string methodName, params object[] args) => AndroidDevice.Record<object>(className, methodName, null, Shown(args));
        public T CallStatic<T>(string methodName, params object[] args) => AndroidDevice.Record<T>(className, methodName, null, Shown(args));
        /// <summary>
        /// Reads no field: the value comes from Answers or is the default, so with no answer set
        /// currentActivity comes back null.
        /// </summary>
        public T GetStatic<T>(string fieldName) => AndroidDevice.Record<T>(className, fieldName, null, new object[0]);
    }
}
