/*
 * Thin wrapper over App Center: DiagnoseApp starts the SDK with the Analytics and Crashes
 * services, and the other methods forward errors, events and the install id to it. TrackError and
 * TrackEvent depend on DiagnoseApp having started those services first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Core.Utility
{
    /// <summary>
    /// Class responsible for Track application errors
    /// </summary>
    public static class DiagnosticTool
    {
        /// <summary>
        /// Diagnose the app.
        /// </summary>
        /// <param name="appKey">App key.</param>
        public static void DiagnoseApp(string appKey = "ios=<IOS_APP_SECRET>;uwp=<UWP_APP_SECRET>;android=<ANDROID_APP_SECRET>")
        {
            // Verbose logging is set before Start so the SDK's own startup messages are included.
            AppCenter.LogLevel = LogLevel.Verbose;
            AppCenter.Start(appKey, typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Get App Center Id
        /// </summary>
        /// <returns>The install identifier async.</returns>
        public static async Task<Guid?> GetInstallIdAsync()
        {
            return await AppCenter.GetInstallIdAsync();
        }

        /// <summary>
        /// Reports a handled exception to Crashes; the optional properties are attached to that
        /// report and may be null.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Crashes.TrackError(exception, properties);
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }

        public static void TestNonFatal()
        {
            // Throwing and catching gives the exception a real stack trace before it is reported
            // as a handled error.
            try
            {
                throw new Exception("TestNonFatal");
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }

        public static void TestNonFatalWithData()
        {
            try
            {
                throw new Exception("TestNonFatalWithData");
            }
            catch (Exception ex)
            {
                // One fixed key and value pair checks that properties travel with a handled error
                // report.
                var props = new Dictionary<string, string>
                {
                    {"TestKey", "TestValue"}
                };

                TrackError(ex, props);
            }
        }

        public static void TestCrash()
        {
        }
    }
}
