// Stand-in for the vendor GNSS SDK: the receiver's correction values interface (the IMU centering alignment error).
namespace Brimeto.Ssi.Interfaces.Corrections
{
	public interface IImuCenteringAlignmentError
	{
		double Pitch { get; }
		double Roll { get; }
	}

	public interface ISsiCorrectionValues : ISsiInterface
	{
		T GetError<T>() where T : class;
	}
}
