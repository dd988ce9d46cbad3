// Stand-in for Mono.Android: Java.Lang - exceptions, classes (reflection reaches android.os.SystemProperties), the runtime and the clock.
using System.Collections.Generic;
using System.Diagnostics;
using Android.Host;

namespace Java.Lang
{
	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}

	public class InterruptedException : Exception
	{
		public InterruptedException(string message) : base(message)
		{
		}
	}

	public class NullPointerException : RuntimeException
	{
		public NullPointerException(string message) : base(message)
		{
		}
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message)
		{
		}
	}

	public class SecurityException : RuntimeException
	{
		public SecurityException(string message) : base(message)
		{
		}
	}

	public sealed class Class : Object
	{
		static readonly HashSet<string> known = new HashSet<string> { "android.os.SystemProperties", "java.lang.String" };

		Class(string name, System.Type type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }

		internal System.Type Type { get; }

		/// <summary>
		/// Only the two names in known resolve, and the Class carries no type; any other name
		/// throws, even for classes Java has.
		/// </summary>
		public static Class ForName(string className) =>
			known.Contains(className) ? new Class(className, null) : throw new Exception("ClassNotFoundException: " + className);

		public static Class FromType(System.Type type) => new Class(type.FullName, type);

		/// <summary>
		/// The parameter types are ignored, and only SystemProperties.get is found.
		/// </summary>
		public Reflect.Method GetMethod(string name, params Class[] parameterTypes) =>
			Name == "android.os.SystemProperties" && name == "get" ? new Reflect.Method() : throw new Exception("NoSuchMethodException: " + Name + "." + name);
	}

	public class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();

		public static Runtime GetRuntime() => runtime;

		public long TotalMemory() => System.GC.GetGCMemoryInfo().TotalCommittedBytes;

		public long FreeMemory() => System.Math.Max(0, TotalMemory() - System.GC.GetTotalMemory(false));

		// Native libraries come with the process here; the names asked for are kept.
		public void LoadLibrary(string libname) => Phone.Add(Phone.LoadedLibraries, libname);
	}

	public sealed class JavaSystem : Object
	{
		public static long NanoTime() => (long)(Stopwatch.GetTimestamp() * (1e9 / Stopwatch.Frequency));
	}
}

namespace Java.Lang.Reflect
{
	// SystemProperties.get: the device's system property, or "" when it has none.
	public sealed class Method : Object
	{
		internal Method()
		{
		}

		public Object Invoke(Object receiver, params Object[] args)
		{
			lock (Phone.Sync) return Phone.SystemProperties.TryGetValue(args[0].ToString(), out var value) ? value : "";
		}
	}
}
