/*
 * Declares named subclasses of Xamarin.Forms controls that differ from their base controls only by
 * type. The exceptions are EditField, which adds a bindable Title, and ReadonlyField, which starts
 * read-only.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	internal class CenterTextField : Label { }

	internal class CenterTextFieldTitle : Label { }

	public class DisplayField : Label { }

	public class DisplayFieldLarge : Label { }

	public class DisplayFieldTitle : Label { }

	public class EditField : Entry
	{
		/// <summary>
		/// Title is bindable with a null default and one-way binding, and each change goes through
		/// OnTitleChanged.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(string), null, BindingMode.OneWay, null, OnTitleChanged);

		private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((EditField)bindable).Title = (string)newValue;
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
	}

	public class MainContentLayout : StackLayout { }

	public class PickerField : Picker { }

	public class ReadonlyField : EditField
	{
		public ReadonlyField()
		{
			// Every ReadonlyField starts read-only and still inherits the bindable Title from
			// EditField.
			IsReadOnly = true;
		}
	}

	public class SectionTitleLabel : Label { }
}
