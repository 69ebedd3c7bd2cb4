/*
 * Holds the selectable rows for producers and plants, plus a grouped list of a plant's mixes. In
 * the producer and plant cells, IsChecked swaps a checked or unchecked right icon and raises a
 * change. ConcreteMixList is headed by the plant's name and holds one cell per active, non-deleted
 * mix. It listens to the plant and rebuilds itself whenever the plant raises PropertyChanged.
 */
using Core.Authentication.Model;
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.UI;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Core.Utility.Custom;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Core.UI.Utility;

namespace Core.UI.Models
{
    public class ProducerCell : ImpEntityCellBase<Producer>
    {
        public ProducerCell() : base()
        {

        }

        public override void SetValues()
        {
            base.SetValues();
            
            // A null name shows as an empty title.
            Title = DBEntity.Name ?? "";

            Attributes = FontAttributes.None;

            // Producer rows show only a title in regular weight.
            IsSubTitleAvailable = false;
                      
        }

        #region Select state
        private bool _isChecked = false;
        /// <summary>
        /// Every assignment replaces RightImage, even when the value is unchanged. The starting
        /// false sets no icon, so RightImage stays as it was until the first assignment.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                if (value)
                {
                    RightImage = ResourceManager.GetIconOfProducerListChecked();
                }
                else
                {
                    RightImage = ResourceManager.GetIconOfProducerListUnchecked();
                }
                OnPropertyChanged("IsChecked");
            }
        }
        #endregion
    }

    public class PlantCell : ImpEntityCellBase<Plant>
    {
        public PlantCell() : base()
        {

        }

        public override void SetValues()
        {
            base.SetValues();
            // + binds tighter than ??, so ?? applies to the whole concatenated string, which is
            // never null. A missing city or name shows as empty: a null city with name "North"
            // gives " - North".
            Title = DBEntity.City + " - "+ DBEntity.Name ?? "";
            IsVisible = true;
        }

        #region Select state
        private bool _isChecked = false;
        /// <summary>
        /// Same checked-icon behaviour as ProducerCell, with the same icons. No icon is set until
        /// the first assignment.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                if (value)
                {
                    RightImage = ResourceManager.GetIconOfProducerListChecked();
                }
                else
                {
                    RightImage = ResourceManager.GetIconOfProducerListUnchecked();
                }
                OnPropertyChanged("IsChecked");
            }
        }
        #endregion    
    }

    public class ConcreteMixList : List<LanviNoMixCell>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Plant _DBEntity;
        /// <summary>
        /// The handler is moved from the old plant to the new one before the rebuild, so only the
        /// current plant's changes reach this list. The value must not be null, because it is
        /// subscribed to right away. Assigning the same plant again still leaves exactly one
        /// subscription.
        /// </summary>
        public virtual Plant DBEntity
        {
            get { return _DBEntity; }
            set
            {
                if (_DBEntity != null)
                {
                    _DBEntity.PropertyChanged -= DBEntity_PropertyChanged;
                }
                _DBEntity = value;
                _DBEntity.PropertyChanged += DBEntity_PropertyChanged;
                SetValues();
            }

        }

        private string _header;
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Any property change on the plant, whatever its name, rebuilds the header and all mix
        /// cells.
        /// </summary>
        private void DBEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetValues();
        }

        public virtual void SetValues()
        {
            Header = DBEntity.Name ?? "";
            // The list is cleared and refilled in place. List<T> raises no collection-change
            // events, so only the Header change is announced to bindings.
            this.Clear();
            var mixes = DBEntity.Mixes;
            // When a plant has null or no mixes, the list stays empty but still gets its header.
            if (mixes != null && mixes.Any())
            {
                foreach (var mix in mixes)
                {
                    // Deleted mixes and inactive mixes are both left out. A mix must be active and
                    // not deleted to appear.
                    if (!mix.IsDeleted && mix.IsActive)
                        this.Add(new LanviNoMixCell()
                        {
                            DBEntity = mix,
                        });
                }
            }
        }
    }
}
