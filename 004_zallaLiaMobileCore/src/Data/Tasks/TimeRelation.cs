/*
 * Gives the direction of a task time relation: Before is 0 and so is the type's default, and After
 * is 1.
 */
namespace zallaLia.Mobile.Core.Data.Tasks
{
    public enum TimeRelation
    {
        Before = 0,
        After = 1
    }
}
