/*
 * Holds a database entity for a right-image cell. Unlike ImpEntityCellBase, it neither subscribes
 * to entity changes nor fills any fields, which leaves that to subclasses.
 */
using Core.Utility.Custom;

namespace Core.UI.Models
{
    public class ImpEntityCellBaseRightImageCell<Entity>: ImpGridCellWithRightImageItemBase, IEntityCellWithRightImage<Entity>
        where Entity : DAL.DBModel.IEntity
    {

        private Entity _DBEntity;
        public virtual Entity DBEntity
        {
            get { return _DBEntity; }
            set
            {
                _DBEntity = value;
            }
        }
    }
}
