namespace Core.Utility
{
    using Core.Utility.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }

        /// <summary>
        /// Called when the application starts.
        /// </summary>
        protected override void OnStart()
        {
        }

        /// <summary>
        /// Called when the application goes to sleep.
        /// </summary>
        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Called when the application resumes.
        /// </summary>
        protected override void OnResume()
        {
        }
    }
}
