namespace Base.MessageCenter
{
    /// <summary>
    /// How a subscriber's handler is invoked when a message is published.
    /// </summary>
    public enum MessageDispatchMode
    {
        /// <summary>On the UI thread when subscribed from it and asked to, else on the publisher's thread.</summary>
        Default,
        /// <summary>On the publisher's thread.</summary>
        Sync,
        /// <summary>On the UI thread, waiting for it.</summary>
        MainThread,
        /// <summary>On the UI thread, without waiting.</summary>
        UiThreadAsync,
        /// <summary>On a thread-pool thread.</summary>
        Async,
        /// <summary>On a background queue that keeps the publishing order.</summary>
        Queue,
        /// <summary>Like Default, holding the handler's target weakly.</summary>
        Weak
    }
}
