// Stand-in for the vendor GNSS SDK: driver base of the joystick feature (Brimeto.Ssi.DriverCommon.Interfaces.Joystick).
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Joystick;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Joystick
{
	public abstract class SsiJoystickBase : ISsiInterface
	{
		public TurningState TurningState { get; protected set; }

		public abstract IEnumerable<JoystickTurnType> ListSupportedTurnTypes();
		public abstract IJoystickTurn CreateTurn(JoystickTurnType turnType);
		public abstract void StartJoystick(IJoystickTurn turn);
		public abstract void StopJoystick();

		public bool IsSupported(JoystickTurnType turnType)
		{
			return ListSupportedTurnTypes().Contains(turnType);
		}
	}
}
