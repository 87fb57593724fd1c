/*
 * Stores one value of a RecordFrame as a SQLite row, keyed by a WorkflowFormField or by ChoiceKey,
 * with a Locked flag and an ObjectID.
 */
using System;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class RecordFrameValue : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof(RecordFrame))]
        public int RecordFrameID { get; set; }

        [Indexed, ForeignKey(typeof(WorkflowFormField), RequiresAccessor = false)]
        public int? FormFieldID { get; set; }

        [Ignore]
        public WorkflowFormField WorkflowFormField 
        {
            get { return LazyLoader.Getter<RecordFrameValue, WorkflowFormField>(this, model => model.FormFieldID); }
        }

        [Ignore]
        public string Key 
        {
            get
            {
                // Chooses the key in this order: the form field's FieldName when FormFieldID is
                // set, else ChoiceKey when it is not null, else an InvalidOperationException. For
                // example, FormFieldID = null and ChoiceKey = "a" gives "a". When both are
                // present, FormFieldID wins.
                if(FormFieldID.HasValue)
                {
                    return WorkflowFormField.FieldName;
                }

                if(ChoiceKey != null)
                {
                    return ChoiceKey;
                }

                throw new InvalidOperationException("Couldn't determine value key!");
            }
        }

        public string ChoiceKey { get; set; }

        public string Value { get; set; }

        public bool Locked { get; set; }

        [IgnoreIndexConvention]
        public int ObjectID { get; set; }
    }
}
