/*
 * Looks up localized strings for resource keys in the app's embedded resources and remembers each
 * result per key.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using TMM.Resx;

namespace TMM
{
	/// <summary>
	/// String extensions.
	/// </summary>
	public static class StringExtensions
	{
		static CultureInfo ci;
		static ResourceManager resourceManager;
		const string ResourceId = "TMM.Resx.AppResources";

		/// <summary>
		/// Translate the specified resource.
		/// </summary>
		/// <param name="value">Value.</param>
		public static string Translate(this string value)
		{
			if (value == null)
			{
				return "";
			}

			// Until Xamarin.Forms is initialized, the key itself is returned and nothing is
			// cached. The culture is therefore fixed on the first call made after initialization.
			if (ci == null)
			{
				if (Xamarin.Forms.Forms.IsInitialized)
				{
					ci = Xamarin.Forms.DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
				}
				else
				{
					return value;
				}
			}


			if (resourceManager == null)
			{
				resourceManager = new ResourceManager(ResourceId, typeof(AppResources).GetTypeInfo().Assembly);
			}

			if (cachedTranslations.ContainsKey(value))
			{
				return cachedTranslations[value];
			}

			var translation = resourceManager.GetString (value, ci);
			// A missing resource falls back to the key, and that fallback is cached too. For
			// example, "accept" with no entry returns "accept" on every later call.
			if (translation == null)
			{
				translation = value;
			}
			cachedTranslations [value] = translation;
			return translation;
		}

		private static readonly Dictionary<string, string> cachedTranslations = new Dictionary<string, string> ();
	}
}
