/*
 * Declares a workflow step view model that is loaded from a workflow node and a record. It carries
 * the remote workflow context and the workflow service, and yields the record frame, attachments
 * and plan links. It creates thumbnails for new images and accepts record files. A parameterless
 * NotificationEvent delegate is declared alongside.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.Data.Plans;

namespace zallaLia.Mobile.Core.ViewModels
{
    public delegate void NotificationEvent();

    public interface IWorkflowViewModel
    {
        RemoteWorkflowContext WorkflowContext { get; set; }

        void LoadFrom(WorkflowNode node, Record record);
        RecordFrame GetFrame();
        void CreateThumbnailsForNewImages();
        IEnumerable<RecordFile> GetAttachments();

        IWorkflowService WorkflowService { get; set; }

        IEnumerable<PlanLink> GetPlanLinks();
        void SetRecordFiles(IEnumerable<RecordFile> recordFiles);
    }
}
