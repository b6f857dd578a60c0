// Stand-in for the Unity engine's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy, ...) and
// for com.unity3d.player.UnityPlayer. A "Java class" is the C# class of that full name ('$' for a nested class),
// called by reflection; a plugin calls an AndroidJavaProxy through Invoke, as the Java side does.
// It also stands in for an iOS player's link step: DllImport("__Internal") resolves to the iOS plugin stand-in.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		internal object obj;
		internal Type type;

		internal AndroidJavaObject() { }

		internal static AndroidJavaObject Wrap(object o) => o == null ? null : new AndroidJavaObject { obj = o, type = o.GetType() };

		internal static Type FindClass(string className)
		{
			string name = className.Replace('$', '+');
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
			return t ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		internal static object Invoke(Type type, object target, string methodName, object[] args)
		{
			MethodInfo m = type.GetMethods(Any).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			ParameterInfo[] p = m.GetParameters();
			object[] values = args.Select((a, i) => a is AndroidJavaObject j && p[i].ParameterType != typeof(AndroidJavaObject) ? j.obj : a).ToArray();
			return m.Invoke(target, values);
		}

		static T Convert<T>(object value) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)Wrap(value) : (T)value;

		static object Field(Type type, object target, string fieldName)
		{
			FieldInfo f = type.GetField(fieldName, Any);
			if (f != null) return f.GetValue(target);
			PropertyInfo p = type.GetProperty(fieldName, Any);
			if (p == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
			return p.GetValue(target);
		}

		public void Call(string methodName, params object[] args) => Invoke(type, obj, methodName, args);
		public T Call<T>(string methodName, params object[] args) => Convert<T>(Invoke(type, obj, methodName, args));
		public T Get<T>(string fieldName) => Convert<T>(Field(type, obj, fieldName));
		public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Invoke(type, null, methodName, args));
		public T GetStatic<T>(string fieldName) => Convert<T>(Field(type, null, fieldName));

		// A handle to the Java object, for AndroidJNIHelper.
		public IntPtr GetRawObject() => GCHandle.ToIntPtr(GCHandle.Alloc(obj));
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			type = FindClass(className);
		}
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			this.javaInterface = javaInterface;
		}

		// What the Java side calls: the proxy's own method of that name.
		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			return AndroidJavaObject.Wrap(AndroidJavaObject.Invoke(GetType(), this, methodName, args));
		}
	}

	public static class AndroidJNIHelper
	{
		public static T ConvertFromJNIArray<T>(IntPtr array)
		{
			GCHandle handle = GCHandle.FromIntPtr(array);
			T result = (T)handle.Target;
			handle.Free();
			return result;
		}
	}

	// DllImport("__Internal") names the iOS app itself, into which the plugin is linked; here, the iOS plugin stand-in.
	static class IOSPluginLoader
	{
		internal static void Register()
		{
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
				name == "__Internal" ? NativeLibrary.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "libheadband_ios.so")) : IntPtr.Zero;
		}
	}
}

namespace com.unity3d.player
{
	public class UnityPlayerActivity
	{
		public void runOnUiThread(UnityEngine.AndroidJavaRunnable runnable) => runnable();
	}

	public class UnityPlayer
	{
		public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

		// Delivered on the engine's main thread at the next frame, as Unity does.
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			UnityEngine.Player.Post(() => UnityEngine.GameObject.Find(gameObjectName)?.SendMessage(methodName, message, UnityEngine.SendMessageOptions.DontRequireReceiver));
		}
	}
}
