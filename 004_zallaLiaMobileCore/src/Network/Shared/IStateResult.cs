/*
 * Gives a result's state through a settable State property: Success (0, the default) or
 * ClientOutOfDate (1).
 */
namespace zallaLia.Mobile.Core.Network.Shared
{
    public enum ResponseState
    {
        Success,
        ClientOutOfDate
    }
    
    public interface IStateResult
    {
        ResponseState State { get; set; }
    }
}
