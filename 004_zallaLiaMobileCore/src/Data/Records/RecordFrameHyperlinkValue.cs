/*
 * Stores one hyperlink value of a record frame as a SQLite row: the link target in Value and its
 * display text in HyperlinkText, tied to a record frame and optionally to a workflow form field.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Workflows;
using SQLite;
using System;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class RecordFrameHyperlinkValue : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
		[ForeignKey(typeof(WorkflowFormField), RequiresAccessor = false)]
		public int? FormFieldID { get; set; }

        [Indexed]
        [ForeignKey(typeof(RecordFrame))]
        public int RecordFrameID { get; set; }

        [Ignore]
        public WorkflowFormField WorkflowFormField { get { return LazyLoader.Getter<RecordFrameHyperlinkValue, WorkflowFormField>(this, model => model.FormFieldID); } }
        [Ignore]
        public string Key
        {
            get
            {
                // Key is the form field's FieldName; a row without FormFieldID has no key, so
                // reading Key throws.
                if (FormFieldID.HasValue) return WorkflowFormField.FieldName;
                throw new InvalidOperationException("Couldn't determine value key!");
            }
        }

        public string Value { get; set; }

        public string HyperlinkText { get; set; }
    }
}
