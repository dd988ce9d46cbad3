// Stand-in for Mono.Android: Java.Lang.Object - the base of Java-bound objects; a Java string converts to and from a .NET string.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		readonly string text;

		public Object()
		{
		}

		Object(string text)
		{
			this.text = text;
		}

		public IntPtr Handle { get; protected set; }

		public virtual void Dispose()
		{
		}

		public override string ToString() => text ?? base.ToString();

		public static implicit operator Object(string value) => value == null ? null : new Object(value);

		public static explicit operator string(Object value) => value?.ToString();
	}

	public interface ICharSequence
	{
	}
}
