using System.Xml.Serialization;

namespace Core.DAL.DBModel
{
    public enum MethodType
    {
        TTF, EA,
    }
}
