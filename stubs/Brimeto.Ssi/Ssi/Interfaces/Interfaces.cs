// Stand-in for the vendor GNSS SDK: streaming state and interface types (Brimeto.Ssi.Interfaces).
using System;

namespace Brimeto.Ssi.Interfaces
{
	public enum StreamingState
	{
		Stopped,
		Start,
		Starting,
		Started,
		Streaming,
		Stop,
		Stopping,
		Finished
	}

	/// <summary>
	/// Names a feature interface a sensor may offer (see ISensor.IsSupported).
	/// </summary>
	public class InterfaceType
	{
		public static readonly InterfaceType Calibration = new InterfaceType(typeof(Brimeto.Ssi.Interfaces.Calibration.ISsiCalibration));

		public InterfaceType(Type interfaceType)
		{
			Interface = interfaceType;
		}

		/// <summary>
		/// The ISsiInterface-derived interface this type stands for.
		/// </summary>
		public Type Interface { get; }
	}
}
