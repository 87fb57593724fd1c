namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    /// <summary>
    /// Marks a sync object that arrives inside its parent complex object rather than on its own.
    /// </summary>
    public interface IComplexObjectChild
    {
    }
}
