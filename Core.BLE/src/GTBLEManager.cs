/*
 * Singleton scan manager that decides which discovered devices enter the shared result map,
 * according to a scope. Each Set method takes the results lock, sets the scope, empties the
 * results and loads its own list, all keyed by upper-cased MAC address. UpdateBLEDeviceHashMap
 * then refreshes known entries and adds new ones only when the scope allows. With no scope every
 * device is accepted; app scope prefers the app's own device objects; project scope skips excluded
 * MACs; section scope only refreshes the devices given up front.
 */
using System.Collections.Generic;
using Core.BLE.Models;
using Core.BLE.Services;
using System.Linq;
using Core.BLE.EventArgs;
using System;

namespace Core.BLE
{
    public class GTBLEManager : BLEManager
    {
        /// <summary>
        /// None, and any value without its own case, falls to the default branch of
        /// UpdateBLEDeviceHashMap and accepts every device.
        /// </summary>
        private GTBLESensor.ScopeTypes _scope;

        private HashSet<string> _excludedByProjectMac;

        /// <summary>
        /// App devices keyed by upper-cased MAC; when MACs repeat, the first one in the list is
        /// kept.
        /// </summary>
        private Dictionary<string, LannelorDevice> _includedByAppDevices = new Dictionary<string, LannelorDevice>();

        public GTBLEManager() : base()
        {
            _scope = GTBLESensor.ScopeTypes.None;
            _excludedByProjectMac = new HashSet<string>();
        }

        /// <summary>
        /// Guards creation of the singleton only; _resultsLocker guards the scope and the device
        /// collections.
        /// </summary>
        private static readonly object _lockObj = new object();

        private static readonly object _resultsLocker = new object();

        private static volatile GTBLEManager _instance;

        /// <summary>
        /// Double-checked locking: the inner null test stops two threads that both saw null from
        /// each creating an instance, and volatile makes the finished instance visible to the
        /// unlocked outer test.
        /// </summary>
        public static GTBLEManager Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new GTBLEManager();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// A null or empty list still switches to app scope with an empty lookup, so every
        /// discovered device is then added as a fresh entry. Example: MACs "ab" and "AB" both
        /// become key "AB", and only the first is kept.
        /// </summary>
        public void SetDevicesIncludedByApp(IList<LannelorDevice> devicesInApp)
        {
            lock (_resultsLocker)
            {
                _scope = GTBLESensor.ScopeTypes.IncludedByApp;
                _includedByAppDevices.Clear();
                DevicesResult.Clear();
                var devicesExist = devicesInApp != null && devicesInApp.Any();
                if (devicesExist)
                {
                    foreach (var device in devicesInApp)
                    {
                        var macAddress = device.MacAddress?.ToUpper();
                        if (!string.IsNullOrEmpty(macAddress) && !_includedByAppDevices.ContainsKey(macAddress))
                        {
                            _includedByAppDevices.Add(macAddress, device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The given devices are copied straight into the results. In this scope, discovery only
        /// refreshes their signal, UUID and name and never adds others.
        /// </summary>
        public void SetDevicesIncludedBySection(IList<LannelorDevice> devicesInSection)
        {
            lock (_resultsLocker)
            {
                _scope = GTBLESensor.ScopeTypes.IncludedBySection;
                DevicesResult.Clear();
                foreach (var device in devicesInSection)
                {
                    var macAddress = device.MacAddress?.ToUpper();
                    if (macAddress != null && macAddress != string.Empty && !DevicesResult.ContainsKey(macAddress))
                    {
                        DevicesResult.Add(macAddress, device);
                    }
                }
            }
        }

        /// <summary>
        /// Excluded MACs are stored upper-cased, so the lookup in UpdateBLEDeviceHashMap ignores
        /// case; a null or empty list excludes nothing.
        /// </summary>
        public void SetDevicesExcludedByProject(IList<string> sensorMacExcludedByProject)
        {
            lock (_resultsLocker)
            {
                _scope = GTBLESensor.ScopeTypes.ExcludedByProject;
                _excludedByProjectMac.Clear();
                DevicesResult.Clear();
                var existExcludedBySensor = sensorMacExcludedByProject != null && sensorMacExcludedByProject.Count() > 0;
                if (existExcludedBySensor)
                {
                    foreach (var sensor in sensorMacExcludedByProject)
                    {
                        if (!_excludedByProjectMac.Contains(sensor.ToUpper()))
                        {
                            _excludedByProjectMac.Add(sensor.ToUpper());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the current scope and its lists. In section scope the map then stays empty,
        /// because discovery never adds entries there.
        /// </summary>
        public void ClearList()
        {
            lock (_resultsLocker)
            {
                DevicesResult.Clear();
            }
        }

        public override void UpdateBLEDeviceHashMap(DeviceDiscoveryInformation deviceDiscoveryInformation)
        {
            lock (_resultsLocker)
            {
                // Upper-casing makes "ab" and "AB" the same key; a discovery without a MAC is
                // dropped.
                var macAddress = deviceDiscoveryInformation.MacAddress?.ToUpper();
                if (string.IsNullOrEmpty(macAddress)) { return; }

                // A device already in the results is refreshed in place in every scope, which
                // keeps the same object that listeners already hold.
                if (DevicesResult.TryGetValue(macAddress, out LannelorDevice lannelorDevicePrior))
                {
                    lannelorDevicePrior.RSSI = deviceDiscoveryInformation.RSSI;
                    lannelorDevicePrior.UUID = deviceDiscoveryInformation.UUID;
                    lannelorDevicePrior.DeviceName = deviceDiscoveryInformation.DeviceName;
                    return;
                }

                switch (_scope)
                {
                    default:
                        DevicesResult.Add(macAddress, LannelorDevice.From(deviceDiscoveryInformation));
                        break;
                    case GTBLESensor.ScopeTypes.IncludedByApp:
                        // Reusing the app's object keeps its app-side data while taking the live
                        // signal, UUID and name; devices unknown to the app are still added as new
                        // entries.
                        if (_includedByAppDevices.TryGetValue(macAddress, out LannelorDevice lannelorDevice))
                        {
                            lannelorDevice.RSSI = deviceDiscoveryInformation.RSSI;
                            lannelorDevice.UUID = deviceDiscoveryInformation.UUID;
                            lannelorDevice.DeviceName = deviceDiscoveryInformation.DeviceName;
                            DevicesResult.Add(macAddress, lannelorDevice);
                        }
                        else
                        {
                            DevicesResult.Add(macAddress, LannelorDevice.From(deviceDiscoveryInformation));
                        }
                        break;
                    case GTBLESensor.ScopeTypes.ExcludedByProject:
                        // Excluded devices are never stored, so each of their later advertisements
                        // is checked again here.
                        if (!_excludedByProjectMac.Contains(macAddress))
                        {
                            DevicesResult.Add(macAddress, LannelorDevice.From(deviceDiscoveryInformation));
                        }
                        break;
                    case GTBLESensor.ScopeTypes.IncludedBySection:
                        // Section scope adds nothing, so only devices passed to
                        // SetDevicesIncludedBySection are ever listed.
                        break;
                }
            }
        }
    }
}
