/*
 * Base of the view models and cell models: raises PropertyChanged for a property name.
 */
namespace Core.Utility.Custom
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class ImpNotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void NotifyPropertyChanged(string info)
        {
            OnPropertyChanged(info);
        }
    }
}
