/*
 * Runs the receiver tilt calibration as an IMUCalibrationHelper subclass and starts it as soon as
 * the object is constructed. Step callbacks copy instructions, progress and the confirm and cancel
 * actions into base-class properties while e-bubble tilt listening runs. On finish it stops
 * listening and records Succeeded. A success first shows a sticky alert and runs FinishAction on
 * the UI thread only after that alert's task completes, while a failure runs FinishAction straight
 * away.
 */
using System;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;

namespace TMM.Model
{
    class TiltCalibration : IMUCalibrationHelper
    {
        public TiltCalibration() : base() => StartTiltCalibration();


        public void StartTiltCalibration()
        {
            LOG.I("Starting tilt calibration...");
            // E-bubble listening is started here, not IMU listening, and the finish callback stops
            // it.
            StartListeningForEBubbleTilt();
            DependencyService.Get<ApplicationModel>().GnssHelper.StartTiltCalibration
            ((TPSDKHelper.StepUpdateInfo info) =>
            {
                StepInstruction = info.Instruction;
                StepFeedback = $"CalibrationState_{info.CalibrationState}".Translate();
                CalibrationType = info.CalibrationType;
                StepProgress = info.Progress / 100;
                ShowEBubble = info.ShowEBubble;
                StepConfirmCommandEnabled = info.CalibrationState != Brimeto.Ssi.Interfaces.Calibration.CalibrationState.CalibrationsFinished;
                confirmAction = info.ConfirmAction;
                ConfirmButtonText = info.ConfirmButtonText;
                cancelAction = info.CancelAction;
            },
            (bool result) =>
            {
                LOG.I($"Tilt calibration finished, success: {result}");
                StopListeningForEBubbleTilt();
                Succeeded = result;
                if (result)
                {
                    DependencyService.Get<IMessage>()
                                     .StickyAlert("calibrationResultTitle".Translate(),
                                        result ? "calibrationFinishedSuccess".Translate() : "calibrationFinishedFailure".Translate())
                                     .ContinueWith((t) =>
                                     {
                                         Device.BeginInvokeOnMainThread(() =>
                                         {
                                             FinishAction?.Invoke();
                                         });
                                     });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FinishAction?.Invoke();
                    });
                }
            }
            );
        }
    }
}
