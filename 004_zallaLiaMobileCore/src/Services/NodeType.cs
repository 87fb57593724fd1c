/*
 * Lists workflow node kinds with explicit values starting at 1, so the default value 0 matches no
 * member.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum NodeType
    {
        StartNode = 1,
        FormNode = 2,
        ChoiceNode = 3,
        MappingNode = 4,
        StepNode = 5,
        SetNode = 6
    }
}
