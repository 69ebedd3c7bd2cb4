/*
 * Exception for an unexpected sensor status. Neither constructor sets SensorStatus, so throwers
 * assign it afterwards.
 */
using Core.BLE.Models;
using System;

namespace Core.BLE.Exceptions
{
    public class InvalidSensorStatusException : Exception
    {
        public InvalidSensorStatusException(string message) : base(message)
        {
        }

        public InvalidSensorStatusException() : base()
        {
        }

        public SensorStatus SensorStatus { get; set; }
    }
}
