/*
 * Declares a concrete mix record: a base entity with an image, a method string and five optional
 * numeric values.
 */
namespace Core.DAL.DBModel
{
    public interface IConcreteMix :IEntity,IEntityWithImage
    {
        string Method { get; set; }
        double? A { get; set; }
        double? B { get; set; }
        double? Datum { get; set; }
        double? T { get; set; }
        double? Q { get; set; }
    }
}
