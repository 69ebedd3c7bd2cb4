namespace Core.Utility
{
    public enum UnitType
    {
        Metric,
        Imperial
    }
}
