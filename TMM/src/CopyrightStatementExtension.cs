using System;
using Xamarin.Forms.Xaml;

namespace TMM
{
	/// <summary>
	/// XAML markup extension {tmm:CopyrightStatement}: the copyright line of the About view, e.g.
	/// "© 2020 Brimeto Inc. All rights reserved".
	/// </summary>
	public class CopyrightStatementExtension : IMarkupExtension
	{
		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return $"© {DateTime.Now.Year} Brimeto Inc. " + "allRightsReserved".Translate();
		}
	}
}
