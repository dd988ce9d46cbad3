using Xamarin.Forms;

namespace TMM
{
	/// <summary>
	/// Empty subclass as a renderer target: CustomSwitchRenderer tints its track blue while on.
	/// </summary>
	public class BlueSwitch : Switch { }
}
