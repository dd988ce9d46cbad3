// Stand-in for Mono.Android: Android.Media.AudioAttributes.
namespace Android.Media
{
	public sealed class AudioAttributes : Java.Lang.Object
	{
	}
}
