// Stands in for the LanviNo concrete temperature sensors (the devices the app talks to over Bluetooth LE). Each one
// advertises a name, a MAC and a signal strength, and logs a temperature sample every IntervalMinutes from StartedAt
// on, read off its temperature curve (hours since the start, °C; straight lines between the points). Everything it
// answers is derived from that state and its clock, byte for byte as the sensor protocol does: a command written to
// GattClientCommand picks what the next DataBuffer reads return (time tick, log interval, or the log in chunks).
namespace StandIns.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.Json;
    using Core.BLE;
    using Core.BLE.Models;
    using Core.Utility;

    public class SimulatedSensor
    {
        byte command;
        bool unlocked, readingLog;
        int logged, cursor;

        public string Name { get; set; }
        public string Mac { get; set; }
        public int Rssi { get; set; } = -60;
        public bool InRange { get; set; } = true;
        public string Model { get; set; } = "LanviNo";
        public string Hardware { get; set; } = "1.0";
        public string Firmware { get; set; } = "5.2";
        public DateTime StartedAt { get; set; } = DateTime.UtcNow;
        public int IntervalMinutes { get; set; } = 15;
        public double[][] Curve { get; set; } = { new[] { 0.0, 20.0 } };

        /// <summary>How far the sensor's clock runs ahead of this machine's; Advance moves it on.</summary>
        public TimeSpan ClockOffset { get; set; }

        /// <summary>The data file gives the start relative to the program's start.</summary>
        public double StartedHoursAgo
        {
            get => (DateTime.UtcNow - StartedAt).TotalHours;
            set => StartedAt = DateTime.UtcNow.AddHours(-value);
        }

        public DateTime Now => DateTime.UtcNow + ClockOffset;

        public static List<SimulatedSensor> Load(string file) =>
            JsonSerializer.Deserialize<List<SimulatedSensor>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        public void Advance(TimeSpan span) => ClockOffset += span;

        public int SamplesAt(DateTime time) => time < StartedAt ? 0 : (int)((time - StartedAt).TotalMinutes / IntervalMinutes) + 1;

        public DateTime SampleTime(int index) => StartedAt.AddMinutes(index * IntervalMinutes);

        public double TemperatureAt(DateTime time)
        {
            var hours = (time - StartedAt).TotalHours;
            var before = Curve.LastOrDefault(p => p[0] <= hours) ?? Curve[0];
            var after = Curve.FirstOrDefault(p => p[0] >= hours) ?? Curve[Curve.Length - 1];
            return after[0] == before[0] ? before[1] : before[1] + (after[1] - before[1]) * (hours - before[0]) / (after[0] - before[0]);
        }

        /// <summary>The thermistor reading (2 bytes, little-endian) that the app's equation turns back into this temperature.</summary>
        public static byte[] Reading(double celsius)
        {
            int low = 1, high = 2046;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (Equation.CalculateTemperature(middle) > celsius)
                    low = middle + 1;
                else
                    high = middle;
            }
            if (low > 1 && Equation.CalculateTemperature(low - 1) - celsius < celsius - Equation.CalculateTemperature(low))
                low--;
            return new[] { (byte)low, (byte)(low >> 8) };
        }

        /// <summary>A new link: the sensor is locked again and no log read is running.</summary>
        public void Reset()
        {
            command = 0;
            unlocked = readingLog = false;
            logged = SamplesAt(Now);
        }

        public byte[] Read(Guid characteristic)
        {
            if (characteristic == GTDeviceCharacteristics.ModelNumber)
                return Encoding.ASCII.GetBytes(Model);
            if (characteristic == GTDeviceCharacteristics.HardwareVersion)
                return Encoding.ASCII.GetBytes(Hardware);
            if (characteristic == GTDeviceCharacteristics.FirmwareVersion)
                return Encoding.ASCII.GetBytes(Firmware);
            if (characteristic == GTDeviceCharacteristics.ManufacturerName)
                return Encoding.ASCII.GetBytes("LanviNo");
            if (characteristic == GTDeviceCharacteristics.DeviceName)
                return Encoding.ASCII.GetBytes(Name);
            if (characteristic == GTDeviceCharacteristics.DeviceStatus)
                return new[] { (byte)(readingLog ? SensorStatus.Busy : SensorStatus.Active) };
            if (characteristic == GTDeviceCharacteristics.TemperatureSensor1)
                return Reading(TemperatureAt(Now));
            if (characteristic == GTDeviceCharacteristics.InternalLoggerCounter)
            {
                // The log as of this read is what a following ReadLog streams and what the time tick counts from.
                logged = SamplesAt(Now);
                return BitConverter.GetBytes(logged * 2);
            }
            if (characteristic != GTDeviceCharacteristics.DataBuffer)
                return new byte[0];
            if (readingLog)
            {
                var chunk = new List<byte>();
                for (; cursor < logged * 2 && chunk.Count < 20; cursor += 2)
                    chunk.AddRange(Reading(TemperatureAt(SampleTime(cursor / 2))));
                readingLog = chunk.Count > 0;
                return chunk.ToArray();
            }
            if (command == GTDeviceCommands.TimerTick[0])
                return BitConverter.GetBytes(logged == 0 ? 0 : (int)(Now - SampleTime(logged - 1)).TotalMinutes);
            if (command == GTDeviceCommands.ReadInterval[0])
                return BitConverter.GetBytes(IntervalMinutes);
            return new byte[0];
        }

        public bool Write(Guid characteristic, byte[] data)
        {
            if (characteristic == GTDeviceCharacteristics.GattClientCommand && data.Length == 1)
            {
                unlocked |= data[0] == GTDeviceCommands.UnlockV40[0];
                if (!unlocked || data[0] < 0xD0 || data[0] > 0xDF)
                    return false;
                command = data[0];
                readingLog = command == GTDeviceCommands.ReadLog[0];
                cursor = 0;
                return true;
            }
            // Right after ReadLog: the byte offset to stream from (a partial download).
            if (characteristic == GTDeviceCharacteristics.DataBuffer && readingLog && data.Length == 2)
            {
                var offset = data[0] + 256 * data[1];
                if (offset % 2 != 0 || offset > logged * 2)
                    return false;
                cursor = offset;
                return true;
            }
            return false;
        }
    }
}
