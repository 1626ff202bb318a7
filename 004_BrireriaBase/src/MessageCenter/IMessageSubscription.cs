using System;

namespace Base.MessageCenter
{
    /// <summary>
    /// A subscription returned by MessageCenter.Subscribe; disposing it unsubscribes.
    /// </summary>
    public interface IMessageSubscription : IDisposable
    {
        string Key { get; }
    }
}
