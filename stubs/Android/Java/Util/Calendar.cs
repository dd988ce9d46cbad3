// Stand-in for Mono.Android: Java.Util.Calendar and Date - local date and time, months counted from 0.
using System;

namespace Java.Util
{
	public class Date : Java.Lang.Object
	{
		internal Date(DateTime value)
		{
			Value = value;
		}

		internal DateTime Value { get; }
	}

	public class Calendar : Java.Lang.Object
	{
		DateTime value = DateTime.Now;

		public static Calendar Instance => new Calendar();

		public Date Time => new Date(value);

		// The milliseconds are kept, as Java does.
		public void Set(int year, int month, int date, int hourOfDay, int minute, int second) =>
			value = new DateTime(year, month + 1, date, hourOfDay, minute, second, value.Millisecond);
	}
}
