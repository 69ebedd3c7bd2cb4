/*
 * String event names: a few short identifiers for app and connection events, then readable 'Screen
 * -> action' names grouped by screen.
 */
namespace Core.Utility.Messages
{
    public static class MessageEvent
    {
        /// <summary>
        /// These values are lower-case snake_case, while BLEDisconnected below uses its own name as
        /// the value.
        /// </summary>
        public const string InvalidToken = "invalid_token";
        public const string DataUpdated = "i_update_data";
        public const string SendMessage = "message";
        public const string ApplicationSleep = "application_sleep";
        public const string ApplicationHeartBeated = "application_heartbeated";
        public const string BLEDisconnected = "BLEDisconnected";
        /// <summary>
        /// The spaces and arrow are part of each value, so anything matching by string equality
        /// must see them exactly, and changing the text changes the key.
        /// </summary>
        public const string ActiveProjectsOpenProject = "Active Projects -> Open a project";
        public const string ActiveProjectsCreateProject = "Active Projects -> Create a project";
        public const string ActiveProjectsEditProject = "Active Projects -> Edit a project";
        public const string ActiveProjectsShareProject = "Active Projects -> Share a project";
        public const string ActiveProjectsDeleteProject = "Active Projects -> Delete a project";
        public const string ActiveProjectsSearch = "Active Projects -> Search";
        public const string ActiveProjectsArchiveProject = "Active Projects -> Archive a project";

        public const string SectionsOpenSection = "Sections -> Open a section";
        public const string SectionsCreateSection = "Sections -> Create a section";
        public const string SectionsEditSection = "Sections -> Edit a section";
        /// <summary>
        /// Sections, Sensors and SensorData each have their own share value, so the screen that
        /// raised a share can be told apart.
        /// </summary>
        public const string SectionsShareProject = "Sections -> Share Project";
        public const string SectionsDeleteSection = "Sections -> Delete a section";

        public const string SensorsOpenSensor = "Sensors -> Open a sensor";
        public const string SensorsCreateSensor = "Sensors -> Create a sensor";
        public const string SensorsEditSensor = "Sensors -> Edit a sensor";
        public const string SensorsShareProject = "Sensors -> Share Project";
        public const string SensorsDeleteSensor = "Sensors -> Delete a sensor";

        public const string SensorDataShareProject = "SensorData -> Share Project";

        /// <summary>
        /// Thresholds have open, create, edit and delete events but no share event, unlike the mix
        /// group below.
        /// </summary>
        public const string ThresholdsOpenThreshold = "Thresholds -> Open a threshold";
        public const string ThresholdsCreateThreshold = "Thresholds -> Create a threshold";
        public const string ThresholdsEditThreshold = "Thresholds -> Edit a threshold";
        public const string ThresholdsDeleteThreshold = "Thresholds -> Delete a threshold";

        public const string MixesOpenMix = "Mixes -> Open a mix";
        public const string MixesCreateMix = "Mixes -> Create a mix";
        public const string MixesEditMix = "Mixes -> Edit a mix";
        public const string MixesShareMix = "Mixes -> Share mix";
        public const string MixesDeleteMix = "Mixes -> Delete a mix";
    }
}
