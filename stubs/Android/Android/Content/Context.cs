// Stand-in for Mono.Android's Android.Content.Context.
namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
	}
}
