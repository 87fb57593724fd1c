namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Navigation parameters of the associated records screen: a form field of a running workflow
    /// (its ID and the workflow context), or a stored record field.
    /// </summary>
    public class RecordFieldAssociatedRecordParameters
    {
        public int WorkflowFormFieldID { get; set; }

        public string WorkflowContextIdentifier { get; set; }

        public int RecordFieldID { get; set; }
    }
}
