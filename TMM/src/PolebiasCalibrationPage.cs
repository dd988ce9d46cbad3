/*
 * Defines three calibration pages, one each for tilt, bias and pole bias calibration. Each passes
 * a translated title, the application instance and a cancel action to CalibrationBasePage, and
 * overrides CreateCalibrationView to return the matching view. The tilt and bias views are given
 * the base FinishCalibrationAction as their completion callback. The pole bias view is given a
 * local handler that reports the outcome through instance.FinishIntentCalibration, adding pitch
 * and roll values only on success.
 */
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Corrections;
using Brimeto.Ssi.Interfaces.Gnss;

namespace TMM {
    class EBubbleCalibrationPage : CalibrationBasePage {
        public EBubbleCalibrationPage(ApplicationInstance instance, System.Action cancelAction) : base("tiltCalibration".Translate(), instance, cancelAction) {
        }

        protected override Xamarin.Forms.View CreateCalibrationView() {
            return  new TMM.Pages.Views.TiltCalibrationView(FinishCalibrationAction);
        }
    }

    class IMUCalibrationPage : CalibrationBasePage {
        public IMUCalibrationPage(ApplicationInstance instance, System.Action cancelAction) : base("biasCalibration".Translate(), instance, cancelAction) {
        }

        protected override Xamarin.Forms.View CreateCalibrationView() {
            return new TMM.Pages.Views.BiasCalibrationView(FinishCalibrationAction);
        }
    }

    class PoleBiasCalibrationPage : CalibrationBasePage
    {
        public PoleBiasCalibrationPage(ApplicationInstance instance, System.Action cancelAction) : base("poleBiasCalibration".Translate(), instance, cancelAction) { }

        protected override Xamarin.Forms.View CreateCalibrationView()
        {
            // Passing this handler instead of FinishCalibrationAction is what adds the old and new
            // pitch and roll values to the reported result.
            return new TMM.Pages.Views.PoleBiasCalibrationView(FinishCalibrationActionWithResult);
        }

        /// <summary>
        /// Reports both the current and the new pitch and roll values so the caller can compare
        /// them.
        /// </summary>
        private void FinishCalibrationActionWithResult()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // On failure the dictionary is still empty, so the caller receives false with no pitch
            // or roll keys.
            if (!CalibrationSucceeded)
            {
                instance.FinishIntentCalibration(false, result);
                return;
            }

            // Both values come from GnssHelper and are read only after success is confirmed.
            IImuCenteringAlignmentError polebias_current = instance.AppModel.GnssHelper.GetPoleBiasCalibrationCurrent();
            IImuCenteringAlignmentError polebias_result = instance.AppModel.GnssHelper.GetPoleBiasCalibrationResult();

            // These key names are what the result handed to FinishIntentCalibration carries.
            result.Add("old_Pitch", polebias_current.Pitch);
            result.Add("old_Roll", polebias_current.Roll);
            result.Add("new_Pitch", polebias_result.Pitch);
            result.Add("new_Roll", polebias_result.Roll);

            // The result holds exactly four entries here, keyed old_Pitch, old_Roll, new_Pitch and
            // new_Roll.
            instance.FinishIntentCalibration(true, result);
        }
    }
}
