/*
 * Shows a text file's contents in a popup whose bindings resolve against the page itself. Setting
 * ContentSource triggers change notifications so TextContent re-reads the file, and DoneReading
 * closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TMM.Infrastructure;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class DisplayFirmwareReleaseInfoPopupView : PopupPage
    {
        string contentSource;
        public DisplayFirmwareReleaseInfoPopupView()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against ContentSource, TextContent and DoneReading on
            // this page.
            BindingContext = this;
        }

        public string ContentSource
        {
            get => contentSource;
            set
            {

                contentSource = value;
                OnPropertyChanged(null);
                OnPropertyChanged(nameof(TextContent));

            }
        }
        public string TextContent

        {
            get
            {
                // A missing path yields a fallback message instead of an exception.
                if (!File.Exists(ContentSource))
                {
                    return "File not found";
                }
                // The file is read again on every get.
                return File.ReadAllText(ContentSource);
            }
        }

        public RelayCommand DoneReading
        {
            get => new RelayCommand(x => Close(true));
        }

        void Close(object cancelled)
        {
            // Close window
            RgPluginsPopupManager.PopAsync(true);
        }
    }
}
