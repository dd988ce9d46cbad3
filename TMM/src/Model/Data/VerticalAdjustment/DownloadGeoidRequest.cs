/*
 * Bundles the old and chosen geoid models, an up-to-date flag and a completion callback taking a
 * model and a flag.
 */
using System;
using TMM.Model.BusinessLogic;

namespace TMM.Model.Data.VerticalAdjustment
{
    public class DownloadGeoidRequest
    {
        public GeoidModel OldModel;
        public GeoidModel SelectedModel;
        public bool UpToDate;
        public Action<GeoidModel, bool> FinishAction;
    }
}
