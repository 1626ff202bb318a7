using System;

namespace Base.MessageCenter
{
    /// <summary>
    /// A message sent through the MessageCenter: its key, the data and (for change messages) the old data.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string key, object data = null, object oldData = null, object param1 = null, object param2 = null)
        {
            Key = key;
            Data = data;
            OldData = oldData;
            Param1 = param1;
            Param2 = param2;
        }

        public string Key { get; }

        public object Data { get; }

        public object OldData { get; }

        public object Param1 { get; }

        public object Param2 { get; }
    }
}
