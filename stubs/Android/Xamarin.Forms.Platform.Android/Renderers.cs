// Stand-in for Xamarin.Forms.Platform.Android: the renderer bases, the switch, button and picker renderers, and PlatformEffect.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	// A host attaches the renderer to its element with SetElement; the element's effects then attach to it.
	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IEffectControlProvider where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context)
		{
		}

		public TElement Element { get; private set; }

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null)
			{
				old.PropertyChanged -= ElementPropertyChanged;
				old.EffectControlProvider = null;
			}
			Element = element;
			if (element != null)
				element.PropertyChanged += ElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
			if (element != null)
				element.EffectControlProvider = this;
		}

		void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			if (effect is PlatformEffect platformEffect)
				OnRegisterEffect(platformEffect);
		}

		protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}

		public TNativeView Control { get; private set; }

		/// <summary>
		/// Only stores the control, unlike Xamarin.Forms, whose SetNativeControl also adds the
		/// control to this view group as its child.
		/// </summary>
		protected void SetNativeControl(TNativeView control) => Control = control;

		protected override void OnRegisterEffect(PlatformEffect effect)
		{
			base.OnRegisterEffect(effect);
			effect.SetControl(Control);
		}
	}

	public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
	{
		public SwitchRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			// Nothing here listens to the native switch, so checking it on the device does not set
			// IsToggled, unlike Xamarin.Forms, whose renderer passes checked changes back to the
			// element.
			if (Control == null)
				SetNativeControl(new global::Android.Widget.Switch(Context));
			Control.Checked = e.NewElement.IsToggled;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Switch.IsToggledProperty.PropertyName)
				Control.Checked = Element.IsToggled;
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.TextView>
	{
		public ButtonRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			if (Control == null)
			{
				// A plain TextView stands in for the button, unlike Xamarin.Forms, whose renderer
				// creates an Android button widget.
				SetNativeControl(new global::Android.Widget.TextView(Context));
				Control.Click += (sender, args) => ((IButtonController)Element).SendClicked();
			}
			Control.Text = e.NewElement.Text;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Button.TextProperty.PropertyName)
				Control.Text = Element.Text;
		}
	}

	public interface IPickerRenderer
	{
		void OnClick();
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
	}

	public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
	{
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	// A tap on the text field opens the list of items; the chosen one becomes the selection.
	public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>, IPickerRenderer
	{
		public PickerRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			if (Control == null)
			{
				SetNativeControl(new global::Android.Widget.EditText(Context));
				Control.Click += (sender, args) => ((IPickerRenderer)this).OnClick();
			}
			Control.Text = e.NewElement.SelectedItem?.ToString();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
				Control.Text = Element.SelectedItem?.ToString();
		}

		void IPickerRenderer.OnClick()
		{
			new global::Android.App.AlertDialog.Builder(Context)
				.SetTitle(Element.Title ?? "")
				.SetItems(Element.Items.Select(i => (Java.Lang.ICharSequence)new global::Android.Text.SpannableString(i)).ToArray(),
					(sender, args) => ((IElementController)Element).SetValueFromRenderer(Picker.SelectedIndexProperty, args.Which))
				.Show();
		}
	}
}
