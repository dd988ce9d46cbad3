namespace Brimeto.Ssi.Driver.MockBase
{
	public abstract partial class MockSimulatorBase
	{
		/// <summary>
		/// Starts turning the instrument at the given rates (radians per second, signed per axis);
		/// every instrument timer tick adds them to the idle angles until <see cref="StopJoystick"/>.
		/// </summary>
		/// <param name="horizontalRate">The horizontal rotation rate.</param>
		/// <param name="verticalRate">The vertical rotation rate.</param>
		public void StartJoystick(double horizontalRate, double verticalRate)
		{
			joystickHorizontalRotationRate = horizontalRate;
			joystickVerticalRotationRate = verticalRate;
		}

		/// <summary>
		/// Returns the simulator to its idle state: no joystick motion, no horizontal angle
		/// adjustment, and the instrument timer running.
		/// </summary>
		public void Reset()
		{
			joystickHorizontalRotationRate = 0;
			joystickVerticalRotationRate = 0;
			horizontalAngleAdjusted = 0;
			ResumeInstrumentTimer();
		}
	}
}
