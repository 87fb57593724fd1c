/*
 * Describes how task completion is shown for a record definition, as synced SQLite tables that
 * hang off RecordDefinitionCompletionInformation. A milestone indicator pairs a target option
 * group value with a colour and a ConsideredComplete flag, and owns time ranges that point back to
 * it through MilestoneCompletionIndicatorID. A progress indicator carries a bar with start and end
 * values and its own start and end offsets. The Ignore-marked object properties call Getter with
 * the matching ID each time they are read. The range collection on the milestone indicator is not
 * stored, so it stays null after a load until assigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using SQLite;
using Sync = zallaLia.Mobile.Core.Data.Records.ISyncObject;

namespace zallaLia.Mobile.Core.Data.Tasks
{
    [NeverDeletedRemotely]
    public class MilestoneTaskCompletionIndicator : IRecord, Sync
    {
        /// <summary>
        /// ID is the local key SQLite assigns on insert; SyncID and SyncGuid are separate indexed
        /// columns kept alongside it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof (RecordDefinitionCompletionInformation))]
        [SyncForeignKey(typeof (RecordDefinitionCompletionInformation))]
        [Indexed]
        public int RecordDefinitionCompletionInformationID { get; set; }

        [Ignore]
        public RecordDefinitionCompletionInformation RecordDefinitionCompletionInformation
        {
            get { return this.Getter<MilestoneTaskCompletionIndicator, RecordDefinitionCompletionInformation>(model => model.RecordDefinitionCompletionInformationID); }
        }

        [ForeignKey(typeof (OptionGroupValue))]
        [SyncForeignKey(typeof(OptionGroupValue))]
        [Indexed]
        public int TargetValueID { get; set; }

        [Ignore]
        public OptionGroupValue TargetValue { get { return this.Getter<MilestoneTaskCompletionIndicator, OptionGroupValue>(model => model.TargetValueID); }}

        public string Description { get; set; }

        public Colour Colour { get; set; }
        public bool ConsideredComplete { get; set; }

        [Ignore]
        public IEnumerable<MilestoneCompletionTimeRange> MilestoneCompletionTimeRanges { get; set; } 


        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }

    [NeverDeletedRemotely]
    public class MilestoneCompletionTimeRange : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(MilestoneTaskCompletionIndicator))]
        [SyncForeignKey(typeof(MilestoneTaskCompletionIndicator))]
        [Indexed]
        public int MilestoneCompletionIndicatorID { get; set; }

        [Ignore]
        public MilestoneTaskCompletionIndicator MilestoneCompletionIndicator
        {
            get { return this.Getter<MilestoneCompletionTimeRange, MilestoneTaskCompletionIndicator>(mctr => mctr.MilestoneCompletionIndicatorID); }
        }

        public string Description { get; set; }

        public Colour Colour { get; set; }
        /// <summary>
        /// Each end of the range is given by three columns read together: a TimeRelation to the
        /// target date, a TimeRangeIndicator unit and an integer value, first for the start and
        /// then for the end.
        /// </summary>
        public TimeRelation StartRelationToTargetDate { get; set; }
        public TimeRangeIndicator StartUnitsFromTargetDate { get; set; }
        public int StartTimeValue { get; set; }
        public TimeRelation EndRelationToTargetDate { get; set; }
        public TimeRangeIndicator EndUnitsFromTargetDate { get; set; }
        public int EndTimeValue { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public string FieldToBe { get; set; }
    }

    [NeverDeletedRemotely]
    public class ProgressTaskCompletionIndicator : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof (RecordDefinitionCompletionInformation))]
        [SyncForeignKey(typeof(RecordDefinitionCompletionInformation))]
        [Indexed]
        public int RecordDefinitionCompletionInformationID { get; set; }

        [Ignore]
        public RecordDefinitionCompletionInformation RecordDefinitionCompletionInformation
        {
            get { return this.Getter<ProgressTaskCompletionIndicator, RecordDefinitionCompletionInformation>(model => model.RecordDefinitionCompletionInformationID); }
        }

        public string Description { get; set; }
        public Colour BarColour { get; set; }
        public int BarStart { get; set; }
        public int BarEnd { get; set; }
        public TimeRelation StartRelationToTargetDate { get; set; }
        public TimeRangeIndicator StartUnitsFromTargetDate { get; set; }
        /// <summary>
        /// Unlike the milestone ranges, these time values are nullable, so a row may be stored with
        /// no start or end value.
        /// </summary>
        public int? StartTimeValue { get; set; }
        public TimeRelation EndRelationToTargetDate { get; set; }
        public TimeRangeIndicator EndUnitsFromTargetDate { get; set; }
        public int? EndTimeValue { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }
}
