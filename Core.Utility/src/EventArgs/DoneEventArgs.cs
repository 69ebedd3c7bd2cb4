/*
 * Event data for a finished operation: a result object and an error message string.
 */
using System;
namespace Core.Utility.EventArgs
{
    public class DoneEventArgs : System.EventArgs
    {
        public object Data { get; set; }
        public string Exception { get; set; }
        public DoneEventArgs()
        {
        }
    }
}
