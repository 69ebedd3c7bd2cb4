/*
 * View model for a list row with two lines of text, an image on the right, a delete command and a
 * cancellable flag. Each setter stores its value and then raises a change notification under the
 * property's name, so bound views refresh.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Utility.Custom.ViewModels
{
    public class GridCellWithRightImageItemViewModel : ImpNotifyPropertyChangedBase
    {
        private string _title2;
        private string _title1;
        private ImageSource _rightImage;
        private ICommand _deleteCommand;
        private bool _isCancellable;

        public GridCellWithRightImageItemViewModel()
        {
        }

        /// <summary>
        /// Title1, Title2, RightImage and IsCancellable are virtual, so a subclass can override
        /// them. DeleteCommand is not virtual.
        /// </summary>
        public virtual string Title2
        {
            get
            {
                return _title2;
            }
            set
            {
                _title2 = value;
                // The notification name is a literal string, so renaming a property without also
                // changing this string leaves bound views showing old values.
                OnPropertyChanged("Title2");
            }
        }

        public virtual string Title1
        {
            get
            {
                return _title1;
            }
            set
            {
                _title1 = value;
                OnPropertyChanged("Title1");
            }
        }

        public virtual ImageSource RightImage
        {
            get
            {
                return _rightImage;
            }
            set
            {
                _rightImage = value;
                OnPropertyChanged("RightImage");
            }
        }
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }
        public virtual bool IsCancellable
        {
            get
            {
                return _isCancellable;
            }
            set
            {
                _isCancellable = value;
                OnPropertyChanged("IsCancellable");
            }
        }
    }
}
