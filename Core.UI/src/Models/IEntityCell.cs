/*
 * A list cell that shows one database entity.
 */
namespace Core.UI.Models
{
    public interface IEntityCell<Entity>
    {
        Entity DBEntity { get; set; }
    }

    public interface IEntityCellWithRightImage<Entity>
    {
        Entity DBEntity { get; set; }
    }
}
