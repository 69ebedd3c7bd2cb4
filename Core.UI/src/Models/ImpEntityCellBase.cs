/*
 * Generic list cell bound to a database entity. It listens to the entity's PropertyChanged and
 * runs SetValues again on each change; subclasses override SetValues to fill their own fields.
 * Equality and hashing follow the entity's UUID.
 */
using System.ComponentModel;
using Core.DAL.DBModel;
using Xamarin.Forms;
using Core.Utility.Custom;

namespace Core.UI.Models
{
    public class ImpEntityCellBase<Entity> : ImpGridCellWithLeftRightImagesAndTwoTitlesItemBase, IEntityCell<Entity>
        where Entity : class, IEntity, INotifyPropertyChanged
    {
        private Entity _DBEntity;
        public virtual Entity DBEntity
        {
            get { return _DBEntity; }
            set
            {
                // Detaches from the previous entity, so an entity that has been replaced no longer
                // refreshes this cell.
                if (_DBEntity != null)
                    _DBEntity.PropertyChanged -= DBEntity_PropertyChanged;
                _DBEntity = value;
                _DBEntity.PropertyChanged += DBEntity_PropertyChanged;
                SetValues();
            }
        }

        public virtual void SetValues()
        {
            // A missing name becomes an empty title rather than null.
            Title = DBEntity.Name ?? "";
        }

        private void DBEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetValues();
        }

        /// <summary>
        /// Two cells over entities with the same UUID are equal even if they are different objects.
        /// This affects list lookups and removals that rely on Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ImpEntityCellBase<Entity>))
                return false;

            var myCode = DBEntity.UUID;
            var theirCode = (obj as ImpEntityCellBase<Entity>).DBEntity.UUID;
            return myCode == theirCode;
        }

        public override int GetHashCode()
        {
            return DBEntity.UUID.GetHashCode();
        }
    }
}
