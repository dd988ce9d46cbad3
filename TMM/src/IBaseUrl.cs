/*
 * Contract for supplying a base URL string through Get.
 */
namespace TMM
{
	public interface IBaseUrl
	{
		string Get();
	}
}
