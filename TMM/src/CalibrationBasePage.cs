/*
 * Base for calibration pages. It shows a connect view and a waiting indicator until the GNSS
 * helper reports a connection, then asks the subclass for its calibration view and appends it.
 * After a subclass calls FinishCalibrationAction, a timer checks every half second and reports the
 * result to the instance once no message box is shown or two minutes have passed. A back press
 * cancels by stopping GPS for the intent calibration's position processor and running the supplied
 * cancel action, unless the instance disallows the back button.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading;
using Brimeto.Ssi.Interfaces.Gnss;
using TMM.Pages.Views;
using Brimeto.Ssi.Interfaces.Corrections;
using TMM.Pages.ViewModels;

namespace TMM
{
    abstract class CalibrationBasePage : ContentPage
    {
        private readonly Action cancelAction;
        protected readonly ApplicationInstance instance;
        private Timer closeTimer;
        private DateTime TimeOut;
        private View calibrationView;

        protected abstract View CreateCalibrationView();

        public CalibrationBasePage(string title, ApplicationInstance instance, Action cancelAction)
        {
            Title = title;
            this.instance = instance;
            this.cancelAction = cancelAction;

            StackLayout layout = new StackLayout() { Orientation = StackOrientation.Vertical };

            layout.Children.Add(new ConnectView());

            var block = new Frame();
            // The waiting frame is bound to the inverted IsConnected of the GNSS helper, so it is
            // visible only while the receiver is not connected.
            block.SetBinding(IsVisibleProperty,
                new Binding("IsConnected", converter: new InvertBooleanConverter(),
                    source: instance.AppModel.GnssHelper));
            var innerBlock = new StackLayout() {Orientation = StackOrientation.Vertical};
            block.Content = innerBlock;

            var blockTitle = new SectionTitleLabel() {Text = "waiting".Translate()};
            innerBlock.Children.Add(blockTitle);

            innerBlock.Children.Add(new ActivityIndicator() { IsRunning = true });
            
            layout.Children.Add(block);

            // wait for pole connect
            void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Only a report of IsConnected being true goes further. The handler unsubscribes
                // itself first, so later IsConnected changes do not add a second calibration view.
                if (e.PropertyName != "IsConnected" || !instance.AppModel.GnssHelper.IsConnected) return;
                instance.AppModel.GnssHelper.PropertyChanged -= OnPropertyChanged;

                // The event may arrive off the UI thread, so the view is created and added to the
                // layout on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    calibrationView = CreateCalibrationView();
                    layout.Children.Add(calibrationView);

                });
            }


            instance.AppModel.GnssHelper.PropertyChanged += OnPropertyChanged;
            // A receiver that is already connected (e.g. by the main app) raises no change.
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsConnected"));

            var scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };
            scrollView.Content = layout;
            Content = scrollView;                     
        }

        protected void FinishCalibrationAction()
        {
            // The deadline caps how long an open message box can hold back closing the calibration
            // intent.
            TimeOut = DateTime.Now + TimeSpan.FromMinutes(2);

            // The timer first fires after 500 ms and then every 500 ms on a thread-pool thread,
            // until CheckIfIntentShouldBeClosed disposes it.
            closeTimer = new Timer(o =>
            {
                CheckIfIntentShouldBeClosed();
            }, null, 500, 500);
        }

        private void CheckIfIntentShouldBeClosed()
        {
            // Finishes as soon as no message box is displayed. A message still open keeps the
            // intent alive until it is dismissed or the two minutes set in FinishCalibrationAction
            // run out; the result reported is CalibrationSucceeded.
            if (!DependencyService.Get<IMessage>().IsMessageBoxCurrentlyDisplayed() || DateTime.Now > TimeOut)
            {
                closeTimer?.Dispose();
                instance.FinishIntentCalibration(CalibrationSucceeded, new Dictionary<string, object>());
            }
        }

        /// <summary>
        /// A failed or cancelled calibration is not reported as success to the caller.
        /// </summary>
        protected bool CalibrationSucceeded => (calibrationView?.BindingContext as Model.BusinessLogic.IMUCalibrationHelper)?.Succeeded == true;

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press. When back is allowed, the page cancels and
            // returns the base handler's result.
            return instance.AllowBackButton ? Cancel() : true;
        }

        private bool Cancel()
        {
            DependencyService.Get<AppController>().StopGPS(instance.IntentCalibrationHelper.PositionProcessor);
            cancelAction();
            return base.OnBackButtonPressed();
        }
    }
}
