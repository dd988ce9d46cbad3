/*
 * Lets the user choose the GNSS target reference frame: Off, automatic selection, or a specific
 * frame picked from a second picker. The constructor loads the correction settings and restores
 * both pickers from the stored frame. Choosing Off or automatic in the first picker writes and
 * saves the setting at once and hides the second picker. Choosing the list option shows and
 * focuses the second picker, and its choice is saved when it loses focus.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OBVIBEX;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionOutputView : ContentView
    {
        private CorrectionSettings settings;

        public PositionOutputView()
        {
            settings = DependencyService.Get<Settings>().CorrectionSettings;
            // Settings are loaded before the pickers are filled so the stored frame can be used to
            // restore the selection below.
            settings.LoadSettings();

            InitializeComponent();

            // The order of these three entries matters: indexes 0, 1 and 2 are what the selection
            // handler switches on.
            TargetReferenceFramePicker.ItemsSource = new string[] {
                ReferenceFrameHelper.ReferenceFrameToDisplayString(ReferenceFrameHelper.ReferenceFrameExt.Off),
                ReferenceFrameHelper.ReferenceFrameToDisplayString(ReferenceFrameHelper.ReferenceFrameExt.AutoSelection),
                "selectFromList".Translate()
            };
            ReferenceFramePicker.ItemsSource = ReferenceFrameHelper.GetSelectableTargetReferenceFrames();
            ReferenceFramePicker.ItemDisplayBinding = new Binding(".", converter: new ReferenceFrameToDisplayStringConverter());
            if (settings.GNSSTargetReferenceFrame.Equals(ReferenceFrameHelper.ReferenceFrameExt.Off) || settings.GNSSTargetReferenceFrame.Equals(ReferenceFrameHelper.ReferenceFrameExt.AutoSelection))
            {
                this.TargetReferenceFramePicker.SelectedItem = ReferenceFrameHelper.ReferenceFrameToDisplayString(settings.GNSSTargetReferenceFrame);
            }
            else
            {
                // Index 2 is the list entry, used for any stored frame other than Off or
                // automatic.
                this.TargetReferenceFramePicker.SelectedIndex = 2;
                this.ReferenceFramePicker.SelectedItem = settings.GNSSTargetReferenceFrame;
            }
        }

        private void TargetReferenceFramePicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            switch (this.TargetReferenceFramePicker.SelectedIndex)
            {
                case 0:
                    settings.GNSSTargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.Off;
                    ShowReferenceFramePicker(false);
                    previousTargetReferenceFramePickerSelectedIndex = 0;

                    settings.SaveSettings();
                    break;

                case 1:
                    settings.GNSSTargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.AutoSelection;
                    ShowReferenceFramePicker(false);
                    previousTargetReferenceFramePickerSelectedIndex = 1;

                    settings.SaveSettings();
                    break;

                // This case neither saves nor updates the previous index, so an earlier Off or
                // automatic choice stays available for the revert on unfocus.
                case 2:
                    if (ReferenceFramePicker.SelectedItem != null)
                    {
                        settings.GNSSTargetReferenceFrame = (ReferenceFrameHelper.ReferenceFrameExt)ReferenceFramePicker.SelectedItem;
                    }
                    ShowReferenceFramePicker(true);
                    break;
            }
        }

        private void ShowReferenceFramePicker(bool show)
        {
            // Focus is only requested when the picker actually becomes visible, not again when it
            // is already shown.
            if (ReferenceFramePicker.IsVisible != show)
            {
                ReferenceFramePicker.IsVisible = show;

                if (show)
                {
                    ReferenceFramePicker.Focus();
                }
            }
        }

        private void ReferenceFramePicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // This only changes the setting in memory; it is saved when the picker loses focus.
            settings.GNSSTargetReferenceFrame = (ReferenceFrameHelper.ReferenceFrameExt)ReferenceFramePicker.SelectedItem;
        }

        /// <summary>
        /// Holds the last Off or automatic index (0 or 1), or null when none has been chosen since
        /// the view was created or after a revert has used it.
        /// </summary>
        private int? previousTargetReferenceFramePickerSelectedIndex;

        private void ReferenceFramePicker_OnUnfocused(object sender, FocusEventArgs e)
        {
            // For example, with automatic (index 1) chosen, picking the list entry and then
            // closing the second picker without a choice sets the first picker back to 1.
            if (ReferenceFramePicker.SelectedItem == null && previousTargetReferenceFramePickerSelectedIndex != null && TargetReferenceFramePicker.SelectedIndex == 2)
            {                
                TargetReferenceFramePicker.SelectedIndex = previousTargetReferenceFramePickerSelectedIndex.Value;
                previousTargetReferenceFramePickerSelectedIndex = null;
            }
            else
            {
                settings.SaveSettings();
            }
        }
    }
}
