/*
 * Exception whose only payload is a GattStatus, which is set after construction.
 */
using Core.BLE.Enum;
using System;

namespace Core.BLE.Exceptions
{
    public class GattStatusException : Exception
    {
        public GattStatus GattStatus { get; set; }

        public GattStatusException() : base() { }
    }
}
