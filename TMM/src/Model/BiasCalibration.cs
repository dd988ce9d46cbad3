/*
 * Runs a bias calibration for the sensor and mirrors each step into the bindable properties
 * inherited from IMUCalibrationHelper. The constructor sets StartButtonNotPressed and starts at
 * once. GnssHelper then calls the first callback for each step and the second one when the run
 * ends. Until the user confirms once, steps wait for the confirm button; after that each new
 * step's ConfirmAction is invoked as soon as it arrives. On completion, tilt listening stops,
 * Succeeded is set, and FinishAction runs on the main thread after the result alert is closed.
 */
using System.Threading.Tasks;
using TMM.Infrastructure;
using TMM.Model.BusinessLogic;
using TMM.Pages.ViewModels;
using Brimeto.Ssi.Interfaces.Calibration;
using Xamarin.Forms;

namespace TMM.Model
{
    class BiasCalibration : IMUCalibrationHelper
    {
        private bool startButtonNotPressed;

        public bool StartButtonNotPressed   // on R2, startButton needs to be pressed to start calibration
        {
            get => startButtonNotPressed;
            set
            {
                if(value == StartButtonNotPressed) return;
                startButtonNotPressed = value;
                OnPropertyChanged();
            }
        }
        public BiasCalibration()
        {
            // Set before starting, so the first step waits for the start button.
            StartButtonNotPressed = true;
            StartBiasCalibration();
        }
        public void StartBiasCalibration()
        {
            LOG.I("Starting bias calibration...");
            StartListeningForIMUTilt();
            var appModel = Xamarin.Forms.DependencyService.Get<ApplicationModel>();
            appModel.GnssHelper.StartBiasCalibration(
                ui => {
                    // Once the user has pressed confirm, every later step is confirmed
                    // automatically as it arrives, so only the first step waits for the button.
                    if (!StartButtonNotPressed)
                        ui.ConfirmAction?.Invoke();
                    StepInstruction = ui.Instruction;
                    CalibrationType = ui.CalibrationType;
                    StepImage = string.IsNullOrEmpty(ui.ImageFile) ? null : new FileImageSource { File = ui.ImageFile };
                    // Builds a resource key from the state name, for example
                    // "CalibrationState_RECORDING", and translates it.
                    StepFeedback = ($"CalibrationState_{ui.CalibrationState}").Translate();
                    // Progress arrives as a percentage; 45 becomes 0.45 for the bound progress
                    // value.
                    StepProgress = (ui.Progress / 100.0);
                    ShowEBubble = ui.ShowEBubble;
                    // Confirm is disabled only while the state is RECORDING.
                    StepConfirmCommandEnabled = ! (ui.CalibrationState == CalibrationState.RECORDING);
                    // The confirm action first clears StartButtonNotPressed, which switches later
                    // steps to automatic confirmation, and then confirms this step.
                    confirmAction = () =>
                    {
                        StartButtonNotPressed = false;
                        ui.ConfirmAction?.Invoke();
                    };
                    ConfirmButtonText = ui.ConfirmButtonText;
                    cancelAction = ui.CancelAction;
                },
                result =>
                {   // OnCalibrationCompleted:
                    LOG.I($"Bias calibration finished, success: {result}");
                    StopListeningForIMUTilt();
                    Succeeded = result;
                    // Success and failure both show their text and wait for the user to press OK
                    // before finishing.
                    DependencyService.Get<IMessage>().StickyAlert("calibrationResultTitle".Translate(),
                        result ? "calibrationFinishedSuccess".Translate() : "calibrationFinishedFailure".Translate()).ContinueWith((Task t) =>
                        {
                            // This needs user's interaction on Android ( press OK)
                            Device.BeginInvokeOnMainThread(() => FinishAction?.Invoke());
                        });
                });
        }
    }
}
