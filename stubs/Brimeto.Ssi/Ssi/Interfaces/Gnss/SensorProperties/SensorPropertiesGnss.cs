// Stand-in for the vendor GNSS SDK: GNSS sensor properties (Brimeto.Ssi.Interfaces.Gnss.SensorProperties).
using Brimeto.Ssi.Interfaces.SensorProperties;

namespace Brimeto.Ssi.Interfaces.Gnss.SensorProperties
{
	public interface IIsCatalystReceiverProperty : ISensorProperty<bool>
	{
	}

	public class SensorPropertyTypeGnss : SensorPropertyType
	{
		public static readonly SensorPropertyType IsCatalystReceiver = new SensorPropertyTypeGnss(typeof(IIsCatalystReceiverProperty));

		public SensorPropertyTypeGnss(System.Type propertyInterface) : base(propertyInterface)
		{
		}
	}
}
