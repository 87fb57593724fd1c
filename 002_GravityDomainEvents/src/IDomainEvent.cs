namespace Gravity.DomainEvents
{
    /// <summary>
    /// Marker for every event raised through IEventDispatcher.
    /// </summary>
    public interface IDomainEvent
    {
    }
}
