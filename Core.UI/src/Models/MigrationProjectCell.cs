/*
 * Project row for a migration selection list. The subtitle shows the last update or last archive
 * time, and the right icon reflects whether IsChecked is set.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class MigrationProjectCell : ImpEntityCellBase<Project>
    {
        private bool _isChecked;

        public bool IsChecked {
            get
            {
                return _isChecked;
            }
            set {
                _isChecked = value;
                // The icon is swapped at once, so a toggle shows without waiting for the entity to
                // refresh.
                if (value)
                {
                    RightImage = ResourceManager.GetIconOfChecked();
                }
                else
                {
                    RightImage = ResourceManager.GetIconOfMigrationUnchecked();
                }
                OnPropertyChanged("IsChecked");
            }
        }

        public override void SetValues()
        {
            base.SetValues();
            // Unarchived projects show their last update, archived ones their last archive time.
            if (DBEntity.IsArchived == false)
            {
                Subtitle = DBEntity.LastUpdateString;
            }
            else
            {
                Subtitle = DBEntity.LastArchiveString;
            }

            LeftImage = ResourceManager.GetIconOfProject();

            // Derived from IsChecked here so the first fill, before IsChecked is ever set, shows
            // the unchecked icon.
            if (IsChecked)
            {
                RightImage = ResourceManager.GetIconOfChecked();
            } else
            {
                RightImage = ResourceManager.GetIconOfMigrationUnchecked();
            }
            
            AspectRatio = Aspect.AspectFit; //keeps aspect ratio AND ALSO stretch the width the height is set to the view 
            IsVisible = true;
        }

    }

}
