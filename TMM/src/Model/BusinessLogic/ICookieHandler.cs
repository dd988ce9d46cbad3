/*
 * Contract with a single operation that clears all stored cookies.
 */
namespace TMM.Model.BusinessLogic
{
    public interface ICookieHandler
    {
        void ClearAllCookies();
    }
}
