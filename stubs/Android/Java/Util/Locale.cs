// Stand-in for Mono.Android: Java.Util.Locale - the device's language and country, "en_US" unless set.
namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale(string language, string country)
		{
			Language = language;
			Country = country;
		}

		public static Locale Default { get; set; } = new Locale("en", "US");

		public string Language { get; }

		public string Country { get; }

		public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
	}
}
