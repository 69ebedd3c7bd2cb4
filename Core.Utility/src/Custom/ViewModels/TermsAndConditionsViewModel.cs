/*
 * Holds the command a terms-and-conditions view binds to. Assigning the command raises a change
 * notification, so a binding made before the assignment still picks up the command.
 */
using System.Windows.Input;

namespace Core.Utility.Custom.ViewModels
{
    public class TermsAndConditionsViewModel : ImpNotifyPropertyChangedBase
    {
        private ICommand _openTermsAndConditions;
        public TermsAndConditionsViewModel()
        {
        }

        public ICommand OpenTermsAndConditions
        {
            get
            {
                return _openTermsAndConditions;
            }
            set
            {
                _openTermsAndConditions = value;
                OnPropertyChanged("OpenTermsAndConditions");

            }
        }
    }
}
