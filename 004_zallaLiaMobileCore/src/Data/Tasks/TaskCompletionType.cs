/*
 * Names the two ways a task's completion is tracked; numbering starts at 1, so this type's default
 * value 0 names neither member.
 */
namespace zallaLia.Mobile.Core.Data.Tasks
{
    public enum TaskCompletionType
    {
        Progress = 1,
        Milestone = 2
    }
}
