/*
 * Maps a progress schedule view to a SQLite table and describes how it takes part in sync. Class
 * attributes exclude four server properties and mark the type as never deleted remotely.
 * Foreign-key properties carry sync attributes, and ProjectID is the sync root. Each related
 * object is marked [Ignore] and is fetched through LazyLoader from its matching ID column, so only
 * the IDs are stored.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.ProgressScheduleViews
{
    [IgnoreServerProperty("AppTypes")]
    [IgnoreServerProperty("Programmes")]
    [IgnoreServerProperty("ImportedFiles")]
    [IgnoreServerProperty("SecondSystemScheduleRecordFieldDefinitionID")]
    [NeverDeletedRemotely]
    public class ProgressScheduleView : IRecord, Records.ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public bool PlannedStartEditable { get; set; }
        public bool PlannedFinishEditable { get; set; }
        public bool ActualStartEditable { get; set; }
        public bool ActualFinishEditable { get; set; }

        [ForeignKey(typeof(Records.RecordDefinition))]
        [SyncForeignKey(typeof(Records.RecordDefinition))]
        [Indexed]
        public int RecordDefinitionID { get; set; }

        /// <summary>
        /// LazyLoader is given this instance and a selector for the key column, and it fetches the
        /// related RecordDefinition from that ID.
        /// </summary>
        [Ignore]
        public Records.RecordDefinition RecordDefinition => LazyLoader.Getter<ProgressScheduleView, Records.RecordDefinition>(this, psw => psw.RecordDefinitionID);

        /// <summary>
        /// Not stored in the table. InformationFields and StepFields hold nothing until other code
        /// assigns them.
        /// </summary>
        [Ignore]
        public IEnumerable<ProgressScheduleRecordFieldDefinition> InformationFields { get; set; }

        [Ignore]
        public IEnumerable<ProgressScheduleStepDefinition> StepFields { get; set; }

        /// <summary>
        /// Nullable, so a view can have no title field. In that case the key is null.
        /// </summary>
        [ForeignKey(typeof(ProgressScheduleRecordFieldDefinition))]
        [SyncForeignKey(typeof(ProgressScheduleRecordFieldDefinition), Name = "TitleScheduleRecordFieldDefinition")]
        [Indexed]
        public int? TitleScheduleRecordFieldDefinitionID { get; set; }

        [Ignore]
        public ProgressScheduleRecordFieldDefinition TitleScheduleRecordFieldDefinition => LazyLoader.Getter<ProgressScheduleView, ProgressScheduleRecordFieldDefinition>(this, psw => psw.TitleScheduleRecordFieldDefinitionID);

        [ForeignKey(typeof(ProgressScheduleRecordFieldDefinition))]
        [SyncForeignKey(typeof(ProgressScheduleRecordFieldDefinition), Name = "SystemScheduleRecordFieldDefinition")]
        [Indexed]
        public int? SystemScheduleRecordFieldDefinitionID { get; set; }

        [Ignore]
        public ProgressScheduleRecordFieldDefinition SystemScheduleRecordFieldDefinition => LazyLoader.Getter<ProgressScheduleView, ProgressScheduleRecordFieldDefinition>(this, psw => psw.SystemScheduleRecordFieldDefinitionID);

        [ForeignKey(typeof(ProgressScheduleRecordFieldDefinition))]
        [SyncForeignKey(typeof(ProgressScheduleRecordFieldDefinition), Name = "SortableScheduleRecordFieldDefinition")]
        [Indexed]
        public int? SortableScheduleRecordFieldDefinitionID { get; set; }

        [Ignore]
        public ProgressScheduleRecordFieldDefinition SortableScheduleRecordFieldDefinition => LazyLoader.Getter<ProgressScheduleView, ProgressScheduleRecordFieldDefinition>(this, psw => psw.SortableScheduleRecordFieldDefinitionID);

        [Records.SyncRoot]
        [Indexed]
        public int ProjectID { get; set; }

        [Ignore]
        public Project Project => LazyLoader.Getter<ProgressScheduleView, Project>(this, psw => psw.ProjectID);

        public string SearchQuery { get; set; }

        /// <summary>
        /// Stored locally but marked ClientSideOnly, unlike the other stored columns.
        /// </summary>
        [ClientSideOnly]
        public bool IsVisible { get; set; }

        public bool IsSyncable { get; set; }

        /// <summary>
        /// SyncGuid and SyncID are both indexed, so lookups by either sync identifier can use an
        /// index.
        /// </summary>
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }
}
