// Stand-in for Mono.Android: Android.OS.Bundle - named values of any kind.
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal void Put(string key, object value)
		{
			lock (values) values[key] = value;
		}

		internal bool ContainsKey(string key)
		{
			lock (values) return values.ContainsKey(key);
		}

		public object Get(string key)
		{
			lock (values) return values.TryGetValue(key, out var value) ? value : null;
		}

		public ICollection<string> KeySet()
		{
			// A copy, so later puts don't show in it, unlike Android's live key set.
			lock (values) return new List<string>(values.Keys);
		}

		public string GetString(string key) => Get(key) as string;

		public void PutString(string key, string value) => Put(key, value);

		public void PutInt(string key, int value) => Put(key, value);

		public void PutFloat(string key, float value) => Put(key, value);

		public void PutIntArray(string key, int[] value) => Put(key, value);

		public void PutBooleanArray(string key, bool[] value) => Put(key, value);
	}
}
