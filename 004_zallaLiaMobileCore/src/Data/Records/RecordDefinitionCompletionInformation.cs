/*
 * A sync record stating which RecordFieldDefinition marks a RecordDefinition as complete, together
 * with the CompletionType and whether a target date applies. Both navigation properties load their
 * targets through LazyLoader from the indexed key IDs. The two indicator collections are marked
 * Ignore, so they are never stored and stay empty until a caller assigns them.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Tasks;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
	[NeverDeletedRemotely]
    public class RecordDefinitionCompletionInformation : IRecord, ISyncObject
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(RecordDefinition))]
        [SyncForeignKey(typeof(RecordDefinition))]
        [Indexed]
        public int RecordDefinitionID { get; set; }

        [Ignore]
        public RecordDefinition RecordDefinition
        {
            get
            {
                // Every read goes through LazyLoader.Getter with the key selector, so the target
                // is found from the current RecordDefinitionID value.
                return LazyLoader.Getter<RecordDefinitionCompletionInformation, RecordDefinition>(this, (rdci) => rdci.RecordDefinitionID);
            }
        }

        [ForeignKey(typeof(RecordFieldDefinition))]
        [SyncForeignKey(typeof(RecordFieldDefinition))]
        [Indexed]
        public int CompletionFieldID { get; set; }

        [Ignore]
        public RecordFieldDefinition CompletionField
        {
            get
            {
                return LazyLoader.Getter<RecordDefinitionCompletionInformation, RecordFieldDefinition>(this, (rdci) => rdci.CompletionFieldID);
            }
        }

        /// <summary>
        /// SQLite-net stores an enum column as its integer value by default.
        /// </summary>
        public TaskCompletionType CompletionType { get; set; }

        public bool HasTargetDate { get; set; }

        /// <summary>
        /// Because of Ignore, neither indicator list is read from or written to the table, and both
        /// are null on a freshly loaded row.
        /// </summary>
        [Ignore]
        public IEnumerable<ProgressTaskCompletionIndicator> ProgressTaskCompletionIndicators { get; set; }

        [Ignore]
        public IEnumerable<MilestoneTaskCompletionIndicator> MilestoneTaskCompletionIndicators { get; set; }
        
        [Indexed]
		[MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }
}
