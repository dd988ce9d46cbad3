/*
 * Declares a routing effect that the platform resolves under the name "TMM.LongPressedEffect". It
 * also declares two attached bindable properties, a command and its parameter, which are set on
 * each view that uses the effect. The static getters and setters read and write those values on
 * any BindableObject, and both default to null.
 */
using System.Windows.Input;
using Xamarin.Forms;

// ReSharper disable once CheckNamespace
namespace TMM.Pages.Effects
{
	public class LongPressedEffect : RoutingEffect
	{
		public LongPressedEffect()
			: base("TMM.LongPressedEffect")
		{
		}

		/// <summary>
		/// Attached to the view rather than stored on the effect, so each view can carry its own
		/// command.
		/// </summary>
		public static readonly BindableProperty CommandProperty =
		    BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

		public static ICommand GetCommand(BindableObject view)
		{
			return (ICommand) view.GetValue(CommandProperty);
		}

		public static void SetCommand(BindableObject view, ICommand value)
		{
			view.SetValue(CommandProperty, value);
		}

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

		public static object GetCommandParameter(BindableObject view)
		{
			return view.GetValue(CommandParameterProperty);
		}

		public static void SetCommandParameter(BindableObject view, object value)
		{
			view.SetValue(CommandParameterProperty, value);
		}
	}
}
