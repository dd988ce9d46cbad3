/*
 * A content view whose visuals come entirely from its XAML markup, which is compiled at build
 * time.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace TMM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuCaptionView : ContentView
    {
        #region Construction
        public MenuCaptionView()
        {
            // Builds the XAML-defined children, so named elements are null until this call runs.
            InitializeComponent();
        }
        #endregion
    }
}
