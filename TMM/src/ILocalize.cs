/*
 * Contract for reading the current culture and setting the app locale.
 */
using System.Globalization;

namespace TMM
{
	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
	}
}
