/*
 * Reports this device's identity on Android: a fixed platform name, a serial number from the
 * licensing library, and brand, manufacturer, model, incremental build and release strings read
 * from Android's Build class. Each property reads its value on every access and caches nothing.
 */
using TMM.Model.Data;
using Android.OS;
using Android.Content;
using Brimeto.Licensing;

namespace TMM
{
	/// <summary>
	/// Implement the device detailed information with android implementation.
	/// </summary>
	class AndroidHardwareInfo : IHardwareInfo
	{
		private Context context;

		public AndroidHardwareInfo(Context context)
		{
			this.context = context;
		}

		override public string Platform
		{
			get
			{
				return "android";
			}
		}
		override public string Serial
		{
			get
			{
				// Builds a new licensing object from the stored context on every read, then
				// returns the serial it reports.
				return LicensingFactory.CreateV2Licensing(context).SerialNumber.Serial;
			}
		}
		override public string Vendor
		{
			get
			{
				return Build.Brand;
			}
		}
		override public string Manufacturer
		{
			get
			{
				return Build.Manufacturer;
			}
		}
		override public string Model
		{
			get
			{
				return Build.Model;
			}
		}
		override public string Variant
		{
			get
			{
				return Build.VERSION.Incremental;
			}
		}
		override public string OsVersion
		{
			get
			{
				return Build.VERSION.Release;
			}
		}
	}
}
