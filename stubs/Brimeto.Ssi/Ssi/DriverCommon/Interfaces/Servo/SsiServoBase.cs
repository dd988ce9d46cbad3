// Stand-in for the vendor GNSS SDK: driver base of the servo feature (Brimeto.Ssi.DriverCommon.Interfaces.Servo).
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Servo;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Servo
{
	public abstract class SsiServoBase : ISsiInterface
	{
		public TurnToState TurnToState { get; protected set; }

		public abstract ITurnToFeature CreateTurnToFeature(TurnToFeatureType turnToFeatureType);
		public abstract void TurnTo(ITurnToParameter parameter);
		public abstract void TurnTo(TurnToSettings turnToSettings);
		public abstract void CancelTurnTo();
		public abstract IEnumerable<TurnToParameterType> ListSupportedTurnToParameterTypes();
		public abstract IEnumerable<TurnToFeatureType> ListSupportedTurnToFeatureTypes(TurnToParameterType turnToParameterType);
		public abstract ITurnToParameter CreateTurnToParameter(TurnToParameterType turnToParameterType);
	}
}
