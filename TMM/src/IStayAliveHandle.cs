/*
 * Handle with paired Start and Stop operations.
 */
namespace TMM
{
	public interface IStayAliveHandle
	{
		void Start();
		void Stop();
	}
}
