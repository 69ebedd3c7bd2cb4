/*
 * Event data for a picked image: its bytes and whether it should be deleted.
 */
using System;

namespace Core.Utility.EventArgs
{
    public class ImagePickedEventArgs : System.EventArgs
    {
        public byte[] ImageBytes { get; set; }
        public bool IsToDelete { get; set; }

    }
}
