using System.Globalization;
using System.Reflection;
using System.Resources;
using TMM.Resx;
using Xunit;

namespace TMM.Tests
{
	public class StringsTests
	{
		// The ResourceManager as StringExtensions.Translate builds it (StringExtensions is not in the build yet).
		[Theory]
		[InlineData("en", "Accept")]
		[InlineData("pl", "Akceptuj")]
		[InlineData("de", "Accept")]
		public void TranslationLookupReturnsTheTextOfTheCulture(string culture, string expected)
		{
			var resourceManager = new ResourceManager("TMM.Resx.AppResources", typeof(AppResources).GetTypeInfo().Assembly);

			Assert.Equal(expected, resourceManager.GetString("accept", new CultureInfo(culture)));
		}
	}
}
