/*
 * Outcome codes an activity can report, including a request to retry.
 */
namespace TMM
{
	public enum ActivityResultCode
	{
		Cancelled,
		OK,
		Failed,
		Retry
	}
}
