/*
 * Content view whose layout is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SetupBatteryOptimizationView : ContentView
  {


    public SetupBatteryOptimizationView()
    {
      // Creates the controls declared in XAML; without this call the view stays empty.
      InitializeComponent();
    }
 

  }
}
