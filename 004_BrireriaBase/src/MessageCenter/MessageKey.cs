namespace Base.MessageCenter
{
    /// <summary>
    /// Message keys shared by publishers and subscribers.
    /// </summary>
    public static class MessageKey
    {
        public const string DEVICE_PLAY_Count_CHANGED = "DEVICE_PLAY_Count_CHANGED";
    }
}
