using Core.Utility.Custom;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// View model for login web links
    /// </summary>
    public class LoginWebLinksViewModel : ImpNotifyPropertyChangedBase
    {
        #region Private variables

        /// <summary>
        /// Login Web Links
        /// </summary>
        private string _loginWebLinks;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWebLinksViewModel"/> class.
        /// </summary>
        /// <param name="link">The link.</param>
        public LoginWebLinksViewModel(string link)
        {
            LoginWebLinks = link;
        }

        /// <summary>
        /// Login Webpage Link property
        /// </summary>
        public string LoginWebLinks
        {
            get
            {
                return _loginWebLinks;
            }
            set
            {
                _loginWebLinks = value;
                OnPropertyChanged(nameof(LoginWebLinks));
            }
        }
    }
}
