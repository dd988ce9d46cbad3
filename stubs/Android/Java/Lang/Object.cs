// Stand-in for Mono.Android's Java.Lang.Object: the base of Java-bound objects.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; protected set; }

		public virtual void Dispose()
		{
		}
	}
}
