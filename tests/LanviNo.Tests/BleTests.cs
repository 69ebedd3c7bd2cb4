/*
 * Tests the BLE stack against the SimulatedBle radio that the host registers as
 * IBLEServiceManager. Each simulated sensor carries its own MAC, range flag, RSSI, interval and
 * temperature readings. Start has to run first in each test, because it fills the radio and
 * manager fields the helpers use. Scan subscribes to DeviceDiscovered, starts a 40 s name-filtered
 * scan and polls until the latest published list satisfies the caller's test; Find builds on it to
 * get one sensor by MAC. Downloaded data is compared, within 0.05, with the sensor's own
 * TemperatureAt at each sample time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.BLE;
using Core.BLE.Enum;
using Core.BLE.Models;
using Core.BLE.Services;
using Core.Utility;
using Core.Utility.Properties;
using StandIns.Host;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Scanning, connecting and downloading through GTBLEManager and LanviNoDevice, with the radio the head registers.</summary>
    public class BleTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Set by Start; null until Start has run.
        /// </summary>
        SimulatedBle radio;
        GTBLEManager manager;

        void Start()
        {
            Head.Start("Core.Utility.App");
            radio = (SimulatedBle)ServiceLocator.GetService<IBLEServiceManager>();
            manager = GTBLEManager.Instance();
        }

        /// <summary>Scans with the app's name filter for 40 s, as the scanning page does, until the list published satisfies heard.</summary>
        List<LannelorDevice> Scan(Func<List<LannelorDevice>, bool> heard)
        {
            List<LannelorDevice> published = null;
            // Each event replaces the list, so only the latest snapshot of discovered devices is
            // tested.
            manager.DeviceDiscovered += (sender, e) => published = e.DiscoveredDevices.Values.ToList();
            HeadlessForms.Run(() => manager.ScanAsync(ScanFilterMode.NAME_ONLY, PropertyGenerator.GetAppBLENameFilter(), null, 40));
            Assert.True(HeadlessForms.RunUntil(() => published != null && heard(published), Wait, true));
            // The scan is stopped before the list is returned.
            manager.StopScanning();
            return published;
        }

        LanviNoDevice Find(SimulatedSensor sensor)
        {
            manager.SetDevicesExcludedByProject(new List<string>());
            // The first Single throws if the MAC is missing or appears more than once in the
            // published list.
            return (LanviNoDevice)Scan(list => list.Any(d => d.MacAddress == sensor.Mac)).Single(d => d.MacAddress == sensor.Mac);
        }

        static void AssertTemperatures(SimulatedSensor sensor, int first, IList<float> data)
        {
            for (var i = 0; i < data.Count; i++)
                Assert.InRange(data[i] - sensor.TemperatureAt(sensor.SampleTime(first + i)), -0.05, 0.05);
        }

        [Fact]
        public void ScanByNameFindsTheSensorsInRangeWithTheirMacAndSignal()
        {
            Start();
            manager.SetDevicesExcludedByProject(new List<string>());

            // Waits for exactly two devices; the loop then checks that each in-range sensor was
            // found and each out-of-range one was not.
            var found = Scan(list => list.Count == 2);

            foreach (var sensor in radio.Sensors)
            {
                var device = found.SingleOrDefault(d => d.MacAddress == sensor.Mac);
                Assert.Equal(sensor.InRange, device != null);
                if (device == null)
                    continue;
                Assert.IsType<LanviNoDevice>(device);
                Assert.Equal(sensor.Rssi, device.RSSI);
                Assert.True(device.HasSignal);
                // The device's UUID is its MAC address.
                Assert.Equal(sensor.Mac, device.UUID);
            }
        }

        [Fact]
        public void ConnectUnlockAndInfoGiveTheFirmware()
        {
            Start();
            var sensor = radio.Sensors.First(s => s.InRange);
            var device = Find(sensor);
            var states = new List<DeviceState>();
            device.DeviceStateChanged += (sender, e) => states.Add(e.deviceState);

            Assert.True(HeadlessForms.Run(() => manager.ConnectToDeviceAsync(device)));
            Assert.True(HeadlessForms.Run(() => device.ReadSensorInformationAsync()));

            Assert.Equal("5.2", device.FirmwareVersion);
            Assert.Equal((5, 2), (device.FirmwareMajorVersion, device.FirmwareMinorVersion));
            Assert.True(device.SupportsPartialDownloading);
            Assert.Equal(sensor.Model, device.ModelNumber);
            Assert.Equal(sensor.IntervalMinutes, device.LogInterval);
            Assert.Equal(SensorStatus.Logging, device.SensorStatus);
            // The states must arrive in exactly this order, ending with BufferTimeTick after the
            // information read.
            Assert.Equal(new[] { DeviceState.Connecting, DeviceState.Connected, DeviceState.Unlocking, DeviceState.Unlocked, DeviceState.BufferTimeTick }, states);
            manager.CancelConnectSensor();
        }

        [Fact]
        public void DownloadsGiveTheSensorsTemperaturesThenOnlyTheNewSamples()
        {
            Start();
            var sensor = radio.Sensors.First(s => s.InRange);
            var device = Find(sensor);

            Assert.True(HeadlessForms.Run(() => manager.ConnectToDeviceAsync(device)));
            Assert.True(HeadlessForms.Run(() => device.ReadSensorDataAsync(0)));

            // The start time as BLEDataDowloadingTaskManager works it out from the time tick and the interval.
            var startTimeAt = DateTimeTool.GetUTCDateTimeStampInSecond() - device.TimeTick * 60 - (device.Data.Count - 1) * device.LogInterval * 60;
            // The number of samples the sensor has logged by its current time; a download from 0
            // has to return all of them.
            var count = sensor.SamplesAt(sensor.Now);
            Assert.Equal(count, device.LogCount);
            Assert.Equal(count, device.Data.Count);
            AssertTemperatures(sensor, 0, device.Data);
            // TimeTick is multiplied by 60, so it counts minutes; the window of 0 to 61 s allows
            // for that rounding.
            Assert.InRange(startTimeAt - DateTimeTool.ConvertDateTimeToTimestampInSecond(sensor.StartedAt), 0, 61);
            // The live Temperature is polled until it comes within 0.05 of the sensor's current
            // value.
            Assert.True(HeadlessForms.RunUntil(() => Math.Abs(device.Temperature - sensor.TemperatureAt(sensor.Now)) < 0.05, Wait));

            // The data page is left, the sensor logs three more samples, and the page is opened again.
            manager.CancelConnectSensor();
            // Advancing three intervals adds exactly three samples; with a 10-minute interval, for
            // example, this is 30 minutes.
            sensor.Advance(TimeSpan.FromMinutes(3 * sensor.IntervalMinutes));
            Assert.True(HeadlessForms.Run(() => manager.ConnectToDeviceAsync(device)));
            // Passing count asks only for the samples after it; StartingLogCount reports where the
            // download began.
            Assert.True(HeadlessForms.Run(() => device.ReadSensorDataAsync(count)));

            Assert.Equal(count, device.StartingLogCount);
            Assert.Equal(count + 3, device.LogCount);
            Assert.Equal(3, device.Data.Count);
            AssertTemperatures(sensor, count, device.Data);

            // A count beyond the sensor's log (it was restarted) downloads the whole log again.
            Assert.True(HeadlessForms.Run(() => device.ReadSensorDataAsync(count + 100)));
            // Here the start falls back to 0, so Data holds the whole log, count + 3 samples.
            Assert.Equal(0, device.StartingLogCount);
            Assert.Equal(count + 3, device.Data.Count);
            manager.CancelConnectSensor();
        }

        [Fact]
        public void ASensorOutOfRangeHasNoSignalAndItsDownloadFails()
        {
            Start();
            var away = radio.Sensors.Single(s => !s.InRange);
            var leaving = radio.Sensors.First(s => s.InRange);
            // A section's sensors, as the sensors page makes them from the database.
            var devices = radio.Sensors.Select(s => (LannelorDevice)new LanviNoDevice { MacAddress = s.Mac, SensorName = s.Name }).ToList();
            // Includes every radio sensor for the section, so the out-of-range one is still
            // published, but with no signal.
            manager.SetDevicesIncludedBySection(devices);

            // Two devices with a signal means every in-range sensor has been heard.
            var published = Scan(list => list.Count(d => d.HasSignal) == 2);

            var awayDevice = (LanviNoDevice)published.Single(d => d.MacAddress == away.Mac);
            Assert.False(awayDevice.HasSignal);
            Assert.Null(awayDevice.RSSI);
            // A device without a signal fails to connect.
            Assert.False(HeadlessForms.Run(() => manager.ConnectToDeviceAsync(awayDevice)));

            // A sensor that was heard and has just gone out of range: the connection fails, not cancelled, nothing
            // downloaded, which is what the data page checks before it shows its warning.
            leaving.InRange = false;
            var leavingDevice = (LanviNoDevice)published.Single(d => d.MacAddress == leaving.Mac);
            Assert.False(HeadlessForms.Run(() => manager.ConnectToDeviceAsync(leavingDevice)));
            Assert.False(manager.IsCancelledConnectToDeviceAsync);
            Assert.Same(leavingDevice, manager.CurrentSensor);
            Assert.False(leavingDevice.IsConnected);
            Assert.Equal(0, leavingDevice.DownloadCount);
        }
    }
}
