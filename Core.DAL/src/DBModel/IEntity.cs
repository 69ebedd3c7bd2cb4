/*
 * Declares the shared record contract: a UUID, a name, a soft-delete flag and three long
 * timestamps. It also declares two optional add-on contracts, one for archive, demo and read-only
 * flags and one for a linked local image.
 */
namespace Core.DAL.DBModel
{
    public interface IEntity
    {
        #region Primary key
        string UUID { get; set; }
        string Name { get; set; }
        bool IsDeleted { get; set; }
        long CreatedAt { get; set; }
        long EditedAt { get; set; }
        long DeletedAt { get; set; }
        #endregion

    }

    public interface IEntityWithFlag
    {
        #region Flag
        bool IsArchived { get; set; }
        bool IsDemo { get; set; }
        bool IsReadOnly { get; set; }
        #endregion
    }

    public interface IEntityWithImage
    {
        #region LocalImage
        string ImageLink { get; set; }
        LocalImage Image { get; set; }
        #endregion
    }
}
