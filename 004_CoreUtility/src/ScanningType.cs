namespace Core.Utility
{
    public enum ScanningType
    {
        Name,
        ServiceUUIDScan
    }
}
