// Stand-in for the vendor GNSS SDK: driver base of the positioning interface (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning).
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning
{
	public abstract class SsiPositioningBase : ISsiPositioning
	{
		protected SsiPositioningBase(ISensor sensor)
		{
		}

		public StreamingState CurrentStreamingState { get; protected set; }

		public event EventHandler<PositioningObservationEventArgs> NewPositioningObservations;

		public abstract IEnumerable<PositioningParameterType> ListSupportedPositioningParameterTypes();
		public abstract IPositioningParameter CreatePositioningParameter(PositioningParameterType positioningParameterType);
		public abstract void StartPositioning(PositioningSettings settings);
		public abstract void StopPositioning();

		public bool IsSupported(PositioningParameterType type)
		{
			return ListSupportedPositioningParameterTypes().Contains(type);
		}

		public IAsyncResult BeginStopPositioning(AsyncCallback callback)
		{
			return AsyncOperation.Begin(StopPositioning, callback);
		}

		public void EndStopPositioning(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		protected void OnNewPositioningObservations(object sender, PositioningObservationEventArgs e)
		{
			NewPositioningObservations?.Invoke(sender, e);
		}
	}

	public class PositioningParameterMotionState : IPositioningParameter
	{
		public PositioningParameterMotionState(MotionState motionState)
		{
		}
	}
}
