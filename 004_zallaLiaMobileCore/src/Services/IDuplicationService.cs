/*
 * Copies information into a FormViewModel: hotspot, plan and plan-link data, a record frame's
 * values, and the data needed to edit the form.
 */
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    public interface IDuplicationService
    {
        void ApplyHotspotInformation(FormViewModel model);
        void DuplicatePlanLink(FormViewModel form);
        void ApplyPlanInformation(FormViewModel form);
        void ApplyFrameToForm(RecordFrame recordFrame, FormViewModel form);
        void SetInfoForEdit(FormViewModel form);
    }
}
