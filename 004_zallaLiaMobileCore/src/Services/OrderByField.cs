/*
 * Lists record sort fields with explicit values 1 and 2, so zero matches neither.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum OrderByField : int
    {
        LastModifiedDate = 1,
        OverDueDate = 2
    }
}
