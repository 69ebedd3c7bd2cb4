/*
 * Event data carrying a received notification's key-value pairs.
 */
using System;
using System.Collections.Generic;
namespace Core.Utility.EventArgs
{
    public class NotificationReceivedEventArgs : System.EventArgs

    {
        public Dictionary<string, string> Data { get; set; }
    }
}
