/// <summary>
/// Holds internal constant version strings recorded for Fody and the Realm weaver.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.0.6";
    internal const string RealmWeaver = "2.1.0.0";
}
