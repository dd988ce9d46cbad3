// Stand-in for Mono.Android: Java.Text.DateFormat - formats a date with a pattern.
using System.Globalization;

namespace Java.Text
{
	public class DateFormat : Java.Lang.Object
	{
		readonly string pattern;

		internal DateFormat(string pattern)
		{
			this.pattern = pattern;
		}

		public string Format(Java.Util.Date date) => date.Value.ToString(pattern, CultureInfo.CurrentCulture);
	}
}
