// Stand-in for the vendor GNSS SDK: joystick turns (Brimeto.Ssi.Interfaces.Joystick).
namespace Brimeto.Ssi.Interfaces.Joystick
{
	public enum DirectionPreset
	{
		UP,
		DOWN,
		LEFT,
		RIGHT,
		FORWARD_LEFT,
		FORWARD_RIGHT,
		BACK_LEFT,
		BACK_RIGHT
	}

	public enum JoystickTurnType
	{
		Preset,
		Open
	}

	public enum TurningState
	{
		Stopped,
		Starting,
		Started,
		Stopping,
		Error
	}

	public interface IJoystickTurn
	{
		JoystickTurnType Type { get; }
	}

	public interface IJoystickTurnVariableDirection : IJoystickTurn
	{
		double HorizontalSpeed { get; set; }
		double VerticalSpeed { get; set; }
	}

	public interface IJoystickTurnPresetDirection : IJoystickTurn
	{
		DirectionPreset Preset { get; set; }
		double Speed { get; set; }
	}

	/// <summary>
	/// A turn at free horizontal and vertical speeds, up to the given maximum.
	/// </summary>
	public class JoystickTurnVariableDirection : IJoystickTurnVariableDirection
	{
		public JoystickTurnVariableDirection(double maxSpeed)
		{
		}

		public JoystickTurnType Type => JoystickTurnType.Open;
		public double HorizontalSpeed { get; set; }
		public double VerticalSpeed { get; set; }
	}

	public class JoystickTurnPresetDirection : IJoystickTurnPresetDirection
	{
		public JoystickTurnPresetDirection(double speed)
		{
			Speed = speed;
		}

		public JoystickTurnType Type => JoystickTurnType.Preset;
		public DirectionPreset Preset { get; set; }
		public double Speed { get; set; }
	}
}
