using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	/// <summary>
	/// XAML markup extension: {tmm:Translate key} or {tmm:Translate Text=key} gives the translated
	/// text of the resource key.
	/// </summary>
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return Text.Translate();
		}
	}
}
