namespace Core.Utility
{
    using Xamarin.Forms;

    /// <summary>
    /// Resource manager.
    /// </summary>
    public class ResourceManager
    {
        #region Image Sources
        private static ImageSource _icSplashScreenIcon = ImageSource.FromFile("splashscreen_giateclogo.png");

        private static ImageSource _icSensorStrong = ImageSource.FromFile("all_sensorstrongsignalicon.png");
        private static ImageSource _icSensorModerate = ImageSource.FromFile("all_sensormoderatesignalicon.png");
        private static ImageSource _icSensorWeak = ImageSource.FromFile("all_sensorweaksignalicon.png");
        private static ImageSource _icNoSignal = ImageSource.FromFile("all_sensornosignalicon.png");

        private static ImageSource _icSensorStrongNotify = ImageSource.FromFile("all_sensorstrongsignalicon_notify.png");
        private static ImageSource _icSensorModerateNotify = ImageSource.FromFile("all_sensormoderatesignalicon_notify.png");
        private static ImageSource _icSensorWeakNotify = ImageSource.FromFile("all_sensorweaksignalicon_notify.png");
        private static ImageSource _icNoSignalNotify = ImageSource.FromFile("all_sensornosignalicon_notify.png");

        private static ImageSource _icProject = ImageSource.FromFile("all_projectimage.png");
        private static ImageSource _icProjectNotify = ImageSource.FromFile("all_projectimage_notify.png");
        private static ImageSource _icSection = ImageSource.FromFile("sectionlistpage_sectionicon.png");
        private static ImageSource _icSectionNotify = ImageSource.FromFile("sectionlistpage_sectionicon_notify.png");

        private static ImageSource _icMixTTF = ImageSource.FromFile("all_truckTTFicon.png");
        private static ImageSource _icMixEA = ImageSource.FromFile("all_truckEAicon.png");
        private static ImageSource _icMix = ImageSource.FromFile("all_mixtruckicon.png");
        private static ImageSource _icMenu3dotgrey = ImageSource.FromFile("all_threedotmenugreyicon.png");
        private static ImageSource _icThreshold = ImageSource.FromFile("threshold_listicon.png");

        // Checked
        private static ImageSource _icChecked = ImageSource.FromFile("all_checkboxcheckedblackicon.png");
        private static ImageSource _icUnchecked = ImageSource.FromFile("all_checkboxuncheckedblackicon.png");

        // Migration checked
        private static ImageSource _icUncheckedMigration = ImageSource.FromFile("migrationpage_checkboxuncheckedblackicon.png");

        private static ImageSource _icUncheckedProducerListIcon = ImageSource.FromFile("all_checkboxuncheckedwhiteicon.png");
        private static ImageSource _icCheckProducerListIcon = ImageSource.FromFile("all_checkboxcheckedwhiteicon.png");

        #endregion Image Sources

        /// <summary>
        /// Gets the splash screen icon.
        /// </summary>
        /// <returns>The splash screen icon.</returns>
        public static ImageSource GetSplashScreenIcon()
        {
            return _icSplashScreenIcon;
        }

        /// <summary>
        /// Gets the icon of strong sensor signal.
        /// </summary>
        /// <returns>The icon of strong sensor signal.</returns>
        public static ImageSource GetIconOfStrongSensorSignal()
        {
            return _icSensorStrong;
        }

        /// <summary>
        /// Gets the icon of moderate sensor signal.
        /// </summary>
        /// <returns>The icon of moderate sensor signal.</returns>
        public static ImageSource GetIconOfModerateSensorSignal()
        {
            return _icSensorModerate;
        }

        /// <summary>
        /// Gets the icon of weak sensor signal.
        /// </summary>
        /// <returns>The icon of weak sensor signal.</returns>
        public static ImageSource GetIconOfWeakSensorSignal()
        {
            return _icSensorWeak;
        }

        /// <summary>
        /// Gets the icon of NO sensor signal.
        /// </summary>
        /// <returns>The icon of NO sensor signal.</returns>
        public static ImageSource GetIconOfNOSensorSignal()
        {
            return _icNoSignal;
        }

        public static ImageSource GetIconOfProject()
        {
            return _icProject;
        }

        public static ImageSource GetIconOfProjectNotify()
        {
            return _icProjectNotify;
        }

        public static ImageSource GetIconOfSection()
        {
            return _icSection;
        }

        /// <summary>
        /// Gets the icon of strong sensor signal with notify.
        /// </summary>
        /// <returns>The icon of strong sensor signal notify.</returns>
        public static ImageSource GetIconOfStrongSensorSignalNotify()
        {
            return _icSensorStrongNotify;
        }

        /// <summary>
        /// Gets the icon of moderate sensor signal with notify.
        /// </summary>
        /// <returns>The icon of moderate sensor signal notify.</returns>
        public static ImageSource GetIconOfModerateSensorSignalNotify()
        {
            return _icSensorModerateNotify;
        }

        /// <summary>
        /// Gets the icon of weak sensor signal with notify.
        /// </summary>
        /// <returns>The icon of weak sensor signal notify.</returns>
        public static ImageSource GetIconOfWeakSensorSignalNotify()
        {
            return _icSensorWeakNotify;
        }

        /// <summary>
        /// Gets the icon of NO sensor signal with notify.
        /// </summary>
        /// <returns>The icon of NO sensor signal notify.</returns>
        public static ImageSource GetIconOfNOSensorSignalNotify()
        {
            return _icNoSignalNotify;
        }

        public static ImageSource GetIconOfSectionNotify()
        {
            return _icSectionNotify;
        }

        /// <summary>
        /// Gets the icon of 3dot menu.
        /// </summary>
        /// <returns>The icon of 3dot menu.</returns>
        public static ImageSource GetIconOf3dotMenu()
        {
            return _icMenu3dotgrey;
        }

        /// <summary>
        /// Gets the icon of checked.
        /// </summary>
        /// <returns>The icon of checked.</returns>
        public static ImageSource GetIconOfChecked()
        {
            return _icChecked;
        }

        /// <summary>
        /// Gets the icon of unchecked.
        /// </summary>
        /// <returns>The icon of unchecked.</returns>
        public static ImageSource GetIconOfUnchecked() {
            return _icUnchecked;
        }

        /// <summary>
        /// Gets the icon of unchecked.
        /// </summary>
        /// <returns>The icon of unchecked.</returns>
        public static ImageSource GetIconOfMigrationUnchecked() {
            return _icUncheckedMigration;
        }

        /// <summary>
        /// Producers the list unchecked icon.
        /// </summary>
        /// <returns>The list unchecked icon.</returns>
        public static ImageSource GetIconOfProducerListUnchecked()
        {
            return _icUncheckedProducerListIcon;
        }

        /// <summary>
        /// Producers the list checked icon.
        /// </summary>
        /// <returns>The list checked icon.</returns>
        public static ImageSource GetIconOfProducerListChecked()
        {
            return _icCheckProducerListIcon;
        }

        /// <summary>
        /// Gets the icon of the mix.
        /// </summary>
        /// <returns>The icon of the mix.</returns>
        public static ImageSource GetIconOfMix()
        {
            return _icMix;
        }

        public static ImageSource GetIconOfMix(bool isTTF)
        {
            return isTTF ? _icMixTTF : _icMixEA;
        }

        public static ImageSource GetIconOfThreshold()
        {
            return _icThreshold;
        }
    }
}
