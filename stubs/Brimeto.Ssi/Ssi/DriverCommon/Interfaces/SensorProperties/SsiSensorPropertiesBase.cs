// Stand-in for the vendor GNSS SDK: driver base of the sensor properties interface (Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties).
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.SensorProperties;

namespace Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties
{
	public abstract class SsiSensorPropertiesBase : ISsiSensorProperties
	{
		protected abstract IEnumerable<ISensorProperty> Properties { get; }

		public bool HasProperty(SensorPropertyType propertyType)
		{
			return Properties.Any(p => propertyType.PropertyInterface.IsInstanceOfType(p));
		}

		public T GetProperty<T>() where T : class, ISensorProperty
		{
			return Properties.OfType<T>().FirstOrDefault();
		}
	}
}
