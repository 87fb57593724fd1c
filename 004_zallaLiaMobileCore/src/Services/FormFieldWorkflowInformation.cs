/*
 * Carries a form field's ID paired with a parent identifier string.
 */
namespace zallaLia.Mobile.Core.Services
{
    public class FormFieldWorkflowInformation
    {
        public string ParentIdentifier { get; set; }
        public int FormFieldID { get; set; }
    }
}
