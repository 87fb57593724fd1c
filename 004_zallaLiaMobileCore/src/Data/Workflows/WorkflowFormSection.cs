/*
 * Maps a titled, ordered section of a workflow form as a SQLite row; the parent form comes back
 * through LazyLoader.Getter and the Fields list is not stored.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    /// <summary>
    /// FormID is named in IgnoreServerProperty and has no property here; the form key is held in
    /// WorkflowFormID.
    /// </summary>
    [IgnoreServerProperty("FormID")]
    public class WorkflowFormSection : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(WorkflowForm)), SyncForeignKey(typeof(WorkflowForm)), Indexed]
        public int WorkflowFormID { get; set; }

        public string Title { get; set; }

        [Ignore]
        public IEnumerable<WorkflowFormField> Fields { get; set; }

        [Indexed, SQLite.MaxLength(36)]
        public string SyncGuid { get; set; }

        [Ignore]
        public WorkflowForm WorkflowForm { get { return LazyLoader.Getter<WorkflowFormSection, WorkflowForm>(this, model => model.WorkflowFormID); } }

        public int SortOrder { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }
}
