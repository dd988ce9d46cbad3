/*
 * Drives a receiver pole bias calibration from the UI as an IMUCalibrationHelper subclass. The
 * constructor subscribes to accuracy updates to keep CorrectionIsOk current and loads the receiver
 * antenna height into the display unit. Starting writes the edited height back in meters, then
 * starts IMU tilt listening and the GNSS-side calibration. Step callbacks copy instructions,
 * progress and actions into base-class properties, and the finish callback stops listening,
 * records Succeeded and runs FinishAction on the UI thread. While the calibration runs, each IMU
 * sample updates RasterAngle against the expected angle from the latest step.
 */
using System;
using System.Windows.Input;
using TMM.Model.BusinessLogic;
using TMM.Model.Data;
using Brimeto.Ssi.Interfaces.Calibration;
using Brimeto.Ssi.Interfaces.Gnss.InertialNavigation;
using Brimeto.Ssi.Interfaces.Gnss;
using Xamarin.Forms;
using static TMM.TPSDKHelper;

namespace TMM.Model
{
    class PoleBiasCalibration : IMUCalibrationHelper
    {
        private double rasterAngle;
        private string antennaHeight;
        private bool calibrationRunning;
        private bool correctionIsOk;
        private readonly ApplicationModel appModel;
        /// <summary>
        /// Expected raster angle in degrees from the latest calibration step; while it is null,
        /// RasterAngle is 0.
        /// </summary>
        private double? expectedRasterAngle;

        public PoleBiasCalibration() : base()
        {
            appModel = DependencyService.Get<ApplicationModel>();
            appModel.UpdateAccuracyEvent += OnUpdateAccuracyEvent;
            // Evaluating once right away sets CorrectionIsOk from the current position, so it does
            // not stay false until the next accuracy event.
            OnUpdateAccuracyEvent(null, EventArgs.Empty);

            var distanceUnit = DependencyService.Get<Settings>().DistanceUnit;
            // The height arrives in meters and is converted to the unit chosen at construction;
            // the continuation sets AntennaHeight on whichever thread completes the task, so
            // PropertyChanged is raised on that thread.
            appModel.GnssHelper.GetAntennaHeight().ContinueWith((o) => AntennaHeight = Settings.MetersToDistanceUnit(o.Result, distanceUnit.Code).ToString());
        }

        private void OnUpdateAccuracyEvent(object sender, EventArgs e)
        {
            var position = appModel.LatestPosition;
            // A missing position, any NaN coordinate, or an HPrecision that is NaN or exactly zero
            // counts as no usable correction.
            if (position == null || double.IsNaN(position.HPrecision) || position.HPrecision == 0 || double.IsNaN(position.Latitude)
                || double.IsNaN(position.Longitude) || double.IsNaN(position.Height))
            {
                CorrectionIsOk = false;
                return;
            }
            // Only the float and fixed solution types listed here count as good enough; every other
            // solution type falls to the default branch.
            switch (position.SolutionType)
            {
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.FixedRtk:
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.OtfFixed:
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.FloatPP:
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.FloatSBAS:
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.FloatRTK:
                    CorrectionIsOk = true;
                    break;
                default:
                    CorrectionIsOk = false;
                    break;
            }
        }

        public double RasterAngle
        {
            get => rasterAngle;
            set
            {
                if (rasterAngle == value)
                    return;
                rasterAngle = value;
                OnPropertyChanged(nameof(RasterAngle));
            }
        }

        /// <summary>
        /// The %1 placeholder in the translated template is replaced by the current distance unit's
        /// name, which is read again on each get.
        /// </summary>
        public string AntennaHeightAndUnitText => "antennaHeightAndUnit".Translate().Replace("%1", DependencyService.Get<Settings>().DistanceUnit.Name);

        public string AntennaHeight
        {
            get => antennaHeight;
            set
            {
                if (antennaHeight == value)
                    return;
                antennaHeight = value;
                OnPropertyChanged(nameof(AntennaHeight));
            }
        }

        public bool CalibrationRunning
        {
            get => calibrationRunning;
            set
            {
                if (calibrationRunning == value)
                    return;
                calibrationRunning = value;
                OnPropertyChanged(nameof(CalibrationRunning));
            }
        }

        public string CorrectionStatus => CorrectionIsOk ? "ok".Translate() : "waiting".Translate();

        public bool CorrectionIsOk
        {
            get => correctionIsOk;
            set
            {
                if (correctionIsOk == value)
                    return;
                correctionIsOk = value;
                OnPropertyChanged(nameof(CorrectionIsOk));
                // CorrectionStatus is computed from CorrectionIsOk, so its change is raised as
                // well.
                OnPropertyChanged(nameof(CorrectionStatus));
            }
        }
        /// <summary>
        /// Each get builds a new RelayCommand around the matching Execute method.
        /// </summary>
        public ICommand StartCalibration => new RelayCommand(ExecuteStartCalibration);
        public ICommand ResetCalibration => new RelayCommand(ExecuteResetCalibration);
        public ICommand CancelCalibration => new RelayCommand(ExecuteCancelCalibration);

        private async void ExecuteStartCalibration(object obj)
        {
            // If the AntennaHeight text does not parse with the current culture, starting does
            // nothing and shows no message.
            if (double.TryParse(AntennaHeight, out double antennaHeightValue))
            {
                var distanceUnit = DependencyService.Get<Settings>().DistanceUnit;
                var correctedAntennaHeight = Settings.DistanceUnitToMeters(antennaHeightValue, distanceUnit.Code);
                // The height must be stored on the receiver before calibration starts; if that
                // fails, an alert is shown and CalibrationRunning stays false.
                var setSuccessfully = await appModel.GnssHelper.SetAntennaHeight(correctedAntennaHeight);
                if (!setSuccessfully)
                {
                    DependencyService.Get<IMessage>().StickyAlert("Error", "failedToSetAntennaHeight".Translate());
                    return;
                }

                CalibrationRunning = true;
                StartPoleBiasCalibration();
            }
        }
        private async void ExecuteResetCalibration(object obj)
        {
            // A reset needs the user's confirmation; its result is only logged and shown as a
            // short alert, and no calibration state in this class changes.
            var result = await DependencyService.Get<IMessage>().Confirm("pleaseConfirm".Translate(), "ResetToFactoryDefaultAdjustment".Translate());
            if (result)
            {
                DependencyService.Get<ApplicationModel>().GnssHelper.ResetPoleBiasCalibration((bool resetSuccess) =>
                {
                    LOG.I($"Reset pole bias calibration finished, success: {resetSuccess}");
                    DependencyService.Get<IMessage>().ShortAlert(resetSuccess ? "success".Translate() : "failed".Translate());
                });
            }
        }

        private void ExecuteCancelCalibration(object obj)
        {
            FinishAction.Invoke();
        }

        public void StartPoleBiasCalibration()
        {
            LOG.I("Starting pole bias calibration...");
            // IMU listening starts before the calibration so that EvaluateImuTilt runs during the
            // steps; the finish callback stops it.
            StartListeningForIMUTilt();
            DependencyService.Get<ApplicationModel>().GnssHelper.StartPoleBiasCalibration
             ((StepUpdateInfo info) =>
              {
                  StepInstruction = info.Instruction;
                  StepFeedback = $"CalibrationState_{info.CalibrationState}".Translate();
                  CalibrationType = info.CalibrationType;
                  StepProgress = info.Progress / 100;
                  ShowEBubble = info.ShowEBubble;
                  // The confirm command stays enabled for every state except CalibrationsFinished.
                  StepConfirmCommandEnabled = info.CalibrationState != CalibrationState.CalibrationsFinished;
                  // Each step replaces this value, null included, and a null zeroes RasterAngle at
                  // the next IMU sample.
                  expectedRasterAngle = info.ExpectedRasterAngle;
                  confirmAction = info.ConfirmAction;
                  ConfirmButtonText = info.ConfirmButtonText;
                  cancelAction = info.CancelAction;

              },
            (bool result) =>
            {
                LOG.I($"Pole bias calibration finished, success: {result}");
                StopListeningForIMUTilt();
                Succeeded = result;
                // FinishAction and the CalibrationRunning reset are posted to the UI thread, since
                // the finish callback may arrive on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    FinishAction?.Invoke();
                    CalibrationRunning = false;
                });
            }
            );
        }

        protected override void EvaluateImuTilt(ImuData data, MotionSensorState state)
        {
            base.EvaluateImuTilt(data, state);
            // Yaw is converted from radians to degrees with its sign dropped, and the expected
            // angle is subtracted: a yaw of -π/2 gives 90°, so with an expected angle of 30,
            // RasterAngle becomes 60.
            RasterAngle = expectedRasterAngle.HasValue ? (Math.Abs(data.Yaw) * 180.0 / Math.PI) - expectedRasterAngle.Value : 0.0;
        }
    }
}
