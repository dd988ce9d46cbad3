// Stand-in for Mono.Android: Java.Util.UUID - a universally unique identifier, from its text form.
namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly System.Guid value;

		UUID(System.Guid value)
		{
			this.value = value;
		}

		public static UUID FromString(string name) => new UUID(System.Guid.Parse(name));

		public override string ToString() => value.ToString();
	}
}
