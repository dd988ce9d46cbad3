// Stand-in for the vendor GNSS SDK: servo turn-to parameters (Brimeto.Ssi.Interfaces.Servo).
namespace Brimeto.Ssi.Interfaces.Servo
{
	public enum TurnToParameterType
	{
		Angle
	}

	public enum TurnToFeatureType
	{
	}

	public enum TurnToState
	{
		Idle,
		Ongoing
	}

	public interface ITurnToFeature
	{
	}

	public interface ITurnToParameter
	{
	}

	public interface ITurnToParameterAngle : ITurnToParameter
	{
		SphericalAngles Angles { get; set; }
	}

	/// <summary>
	/// Angles to turn to, in radians, starting at the given horizontal and vertical angle.
	/// </summary>
	public class TurnToParameterAngle : ITurnToParameterAngle
	{
		public TurnToParameterAngle(double horizontalAngle, double verticalAngle, double maxHorizontalAngle, double maxVerticalAngle)
		{
			Angles = new SphericalAngles(horizontalAngle, verticalAngle);
		}

		public SphericalAngles Angles { get; set; }
	}

	public class TurnToSettings
	{
		public TurnToSettings(ITurnToParameter parameter)
		{
			Parameter = parameter;
		}

		public ITurnToParameter Parameter { get; }
	}
}
