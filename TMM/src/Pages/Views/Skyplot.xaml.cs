/*
 * Draws a sky plot of satellites as dots placed on an absolute layout, and switches the page's
 * visual states between Landscape and Portrait when its size changes. When the binding context
 * becomes a SkyPlotViewModel, the page subscribes to its Satellites collection and builds dots for
 * the items already in it. After that, collection change events add or remove dots. Each dot is a
 * grid whose binding context is the satellite item, and that shared context is how a dot is found
 * again for removal.
 */
using System;
using System.Linq;

using OxyPlot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Skyplot : TabbedPage
    {
        public Skyplot()
        {
            InitializeComponent();

            SizeChanged += (sender, args) =>
            {
                // A square page (Width equal to Height) counts as Portrait.
                var orientation = Width > Height ? "Landscape" : "Portrait";
                VisualStateManager.GoToState(mainStackLayout, orientation);

                // The orientation state is pushed to each direct child as well as to the stack
                // layout itself.
                foreach (var child in mainStackLayout.Children)
                {
                    VisualStateManager.GoToState(child, orientation);
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ViewModels.SkyPlotViewModel viewModel)
            {
                viewModel.Satellites.CollectionChanged += Satellites_CollectionChanged;
                // Items already in the collection raise no change event, so they are added here.
                AddItems(viewModel.Satellites);
            }
        }

        private void Satellites_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                var eOldItems = e.OldItems;
                // The old items list is captured and handed to the queued action, which runs later
                // on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var eOldItem in eOldItems)
                    {
                        try
                        {
                            // If more than one dot shares this item, SingleOrDefault throws and
                            // the empty catch skips it, so no dot is removed for that item.
                            var view = SkyDrawLayout.Children.SingleOrDefault(x => x.BindingContext == eOldItem);
                            if (view != null) SkyDrawLayout.Children.Remove(view);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }

            if (e.NewItems != null)
            {
                var eNewItems = e.NewItems;
                AddItems(eNewItems);
            }
        }

        private void AddItems(System.Collections.IList items)
        {
            // Collection changes may arrive off the UI thread, so dots are built on the main
            // thread; removals above are queued on it too, keeping their order.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var newItem in items)
                {
                    var grid = new Grid
                    {
                        BindingContext = newItem,
                        AnchorX = 15,
                        AnchorY = 15,
                    };
                    // PositionProportional reads the x and y of CalculatedPosition as fractions of
                    // the layout (0.5, 0.5 centres the dot), while width and height stay absolute.
                    grid.SetBinding(AbsoluteLayout.LayoutBoundsProperty, new Binding("CalculatedPosition"));
                    grid.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);

                    var circle = new Circle
                    {
                        Size = 30,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Black
                    };
                    // The black 30-unit circle sits behind the 28-unit coloured one, so a used
                    // satellite shows a 1-unit black ring on each side.
                    circle.SetBinding(IsVisibleProperty, "IsUsed");

                    grid.Children.Add(circle);

                    var circle2 = new Circle
                    {
                        Size = 28,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    };
                    circle2.SetBinding(BackgroundColorProperty, new Binding("DisplayColor", source: newItem));

                    grid.Children.Add(circle2);

                    var label = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    label.SetBinding(Label.TextProperty, "PRN");
                    // Only one of the two PRN labels is visible at a time: this one when IsPRNLong
                    // is false, and the 10-point one below when it is true.
                    label.SetBinding(IsVisibleProperty, "IsPRNLong", converter: new InvertBooleanConverter());

                    grid.Children.Add(label);

                    var label2 = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 10
                    };
                    label2.SetBinding(Label.TextProperty, "PRN");
                    label2.SetBinding(IsVisibleProperty, "IsPRNLong");

                    grid.Children.Add(label2);

                    SkyDrawLayout.Children.Add(grid);
                }
            }
            );
        }
    }
}
