/*
 * Separates workflow form entries into FormField (0, the default) and Comment (1) kinds.
 */
namespace zallaLia.Mobile.Core.Data.Workflows
{
    public enum WorkflowFormFieldType
    {
        FormField = 0,
        Comment = 1
    }
}
