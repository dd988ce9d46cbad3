// Stand-in for the vendor GNSS SDK: GNSS coordinates, rates and interface types (Brimeto.Ssi.Interfaces.Gnss).
namespace Brimeto.Ssi.Interfaces.Gnss
{
	/// <summary>
	/// Latitude and longitude in radians, height in metres.
	/// </summary>
	public class Coordinates
	{
		public Coordinates(double latitude, double longitude, double height)
		{
			Latitude = latitude;
			Longitude = longitude;
			Height = height;
		}

		public double Latitude { get; }
		public double Longitude { get; }
		public double Height { get; }
	}

	public enum MotionSensorState
	{
		NotAvailable,
		NotCalibrated,
		Calibrating,
		Calibrated
	}

	public enum PositionRate
	{
		Hz1,
		Hz2,
		Hz5,
		Hz10,
		Hz20
	}

	public class InterfaceTypeGnss : InterfaceType
	{
		public static readonly InterfaceType InertialNavigation = new InterfaceTypeGnss(typeof(Brimeto.Ssi.Interfaces.Gnss.InertialNavigation.ISsiInertialNavigation));
		public static readonly InterfaceType ElectronicBubble = new InterfaceTypeGnss(typeof(Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble.ISsiElectronicBubble));

		public InterfaceTypeGnss(System.Type interfaceType) : base(interfaceType)
		{
		}
	}

	public interface ISsiOptionCode : ISsiInterface
	{
		void InstallOptionCode(string code);
	}
}
