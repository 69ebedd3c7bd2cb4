/*
 * Connects to a BLE sensor, reads its logged readings and merges them into the database sensor
 * record. DownloadDataAndSaveToBDAsync runs a background task with up to six connection attempts
 * and, once connected, up to six reads. A successful read hands the device to UpdateSensorData,
 * which appends or resets the stored data, updates versions, start time and timestamps, stores the
 * phone position on the project, commits, and broadcasts i_update_data. The static cancellation
 * source is shared with CancelConnectSensor.
 */
using Core.BLE;
using Core.BLE.Models;
using Core.DAL.DBServices;
using Core.Utility;
using Core.Utility.Extentions;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.UI.SyncTasks
{
    public class BLEDataDowloadingTaskManager
    {
        static GTBLEManager gtBLEManagerInstance = GTBLEManager.Instance();
        /// <summary>
        /// Replaced on each download call, so CancelConnectSensor cancels only the most recent
        /// download.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource;

        public BLEDataDowloadingTaskManager()
        {
        }

        /// <summary>
        /// Cancels both the token passed to the connect and read calls and the manager's own
        /// pending connection.
        /// </summary>
        public static void CancelConnectSensor()
        {
            cancellationTokenSource?.Cancel();
            gtBLEManagerInstance?.CancelConnectSensor();
        }

        public static async Task<bool> DownloadDataAndSaveToBDAsync(string sensorUUID, int sensorDataCount, SmartSensorDevice device)
        {
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            // Returns false at once, without starting a background task, when there is no manager
            // or no device.
            if (gtBLEManagerInstance == null || device == null)
            {
                return false;
            }
            return (bool)await TaskManager.StartBackgroundTask(async token =>
            {
                int ConnectionTryCount = 0;
                int ReadingTryCount = 0;

                try
                {
                    // Connect 
                    bool isConnected = false;
                    // The counter is checked with <= 5, so there are up to six attempts, numbered
                    // 0 through 5.
                    while (!isConnected && ConnectionTryCount <= 5)
                    {
                        isConnected = await gtBLEManagerInstance.ConnectToDeviceAsync(device,default, cancellationToken);
                        if (isConnected)
                        {
                            // Read Data 
                            bool result = false;
                            // ReadingTryCount is never reset. After six failed reads the inner
                            // loop ends with isConnected still true, so the outer loop exits and
                            // the task returns false without reconnecting.
                            while (!result && ReadingTryCount <= 5)
                            {
                                result = await gtBLEManagerInstance.CurrentSensor.ReadSensorDataAsync((ushort)sensorDataCount, cancellationToken);

                                if (result)
                                {
                                    await UpdateSensorData(sensorUUID, device);
                                    return true;
                                }
                                else
                                {
                                    // After a failed read, a cancellation request ends the task at
                                    // once instead of retrying.
                                    if (cancellationTokenSource.IsCancellationRequested)
                                    {
                                        Logger.Debug("Connection cancelled");
                                        return false;
                                    }

                                    Logger.Debug("Failed On Read Data, Retry " + ReadingTryCount);
                                    ReadingTryCount++;
                                }
                            }
                        }
                        else
                        {
                            if (cancellationTokenSource.IsCancellationRequested)
                            {
                                Logger.Debug("Connection cancelled");
                                return false;
                            }

                            Logger.Debug("Failed On Connecting, Retry " + ConnectionTryCount);
                            ConnectionTryCount++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from connecting, reading or saving are logged and reported as
                    // false.
                    Logger.Debug(ex);
                }
                return false;
            });
        }

        static async Task UpdateSensorData(string sensorUUID, SmartSensorDevice deviceWithData)
        {
            // The sensor, section and project are modified in place and committed together by
            // CommitTransaction at the end.
            var DALServiceManager = new DALServiceManager();
            var dbSensor = DALServiceManager.GetSensorByUUID(sensorUUID);
            var dbSection = dbSensor?.Section;
            var dbProject = dbSection?.Project;
            // One timestamp in seconds is reused for every field below, so the sensor, section and
            // project agree.
            var dataUpdatedDate = DateTimeTool.GetUTCDateTimeStampInSecond(); // for consistancy between all operation

            DALServiceManager.Update(dbSensor, false);
            DALServiceManager.Update(dbSensor, false);
            DALServiceManager.Update(dbSensor, false);

            // Parse Logged data to db sensor
            // ===== Data Validation
            if (deviceWithData.StartingLogCount > 0 && deviceWithData.StartingLogCount != dbSensor.TemperaturesData.Count)
            {
                // StartingLogCount is treated as the position the batch continues from. If the DB
                // holds 120 readings and the sensor reports 120, its Data is appended; a reported
                // 50 does not match, and the batch is dropped.
                Logger.Message("Starting log count from sensor and data count from DB do not match, ignoring data");
            }
            else
            {
                // new data start
                if (deviceWithData.StartingLogCount == 0)
                {
                    // Clear old data
                    dbSensor.TemperaturesData.Clear();
                    // A starting count of 0 marks a new log, so both stored series are emptied
                    // before the new data is appended.
                    dbSensor.HumiditiesData.Clear();
                }

                // ==== Append new data
                deviceWithData.Data.ForEach(t => dbSensor.TemperaturesData.Add(t));
                // Humidity
                if (deviceWithData.DeviceType == DeviceType.RockGeniePro)
                {
                    if (dbSensor.HumiditiesData != null)
                    {
                        deviceWithData.DataHumidity.ForEach(t => dbSensor.HumiditiesData.Add(t));
                    }
                }
            }

            // Firmware and hardware version
            dbSensor.FirmwareVersion = deviceWithData.FirmwareVersion.Replace(".", "");
            // Dots are stripped, so "1.2.3" is stored as "123". The versions, model and interval
            // are updated even when the data batch was dropped.
            dbSensor.HardwareVersion = deviceWithData.HardwareVersion.Replace(".", "");

            dbSensor.ModelNumber = deviceWithData.ModelNumber;
            dbSensor.LogInterval = deviceWithData.LogInterval;

            // if the log is not in start state or zero start time. start time will calculated as imme difference of sesnor and phone time
            if (deviceWithData.SensorStatus == SensorStatus.Logging || dbSensor.StartTimeAt == 0 || dbSensor.StartTimeAt == 0)
            {
                if (dbSensor.TemperaturesData.Count > 0)
                {
                    // Counts back to the first reading: now, minus TimeTick minutes, minus (count
                    // - 1) log intervals in minutes, all in seconds. With now at 1,000,000,
                    // TimeTick 5, 10 readings and an interval of 15, this gives 1,000,000 - 300 -
                    // 8,100 = 991,600.
                    dbSensor.StartTimeAt = dataUpdatedDate - deviceWithData.TimeTick * 60 - (dbSensor.TemperaturesData.Count - 1) * deviceWithData.LogInterval * 60;

                }
            }

            //update timers
            dbSensor.DataUpdatedAt = dataUpdatedDate;
            dbSensor.EditedAt = dataUpdatedDate;
            dbSection.DataUpdatedAt = dataUpdatedDate;
            dbProject.DataUpdatedAt = dataUpdatedDate;
            dbProject.EditedAt = dataUpdatedDate;
            dbSection.EditedAt = dataUpdatedDate;

            // update position of project
            try
            {
                // A location failure is logged and does not stop the commit. A null position
                // leaves the project's coordinates unchanged.
                var position = await GPS.GetCurrentLocation();
                if (position != null)
                {
                    dbProject.PositionLat = (float)position.Latitude;
                    dbProject.PositionLong = (float)position.Longitude;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
        
            DALServiceManager.CommitTransaction();
            // Broadcast after the commit with no payload.
            MessagingCenter.Send<object, object>("BLEDataDowloadingTaskManager", "i_update_data", null);
        }
    }
}
