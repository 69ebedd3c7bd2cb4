using System;

namespace Core.BLE.Enum
{
    public enum ScanFilterMode
    {
        None,//find all devices
        ByName,//find devices with filtered name
        ByServiceId,//find devices with filtered ByServiceId 
        NAME_ONLY = ByName,
        SERVICE_ID_ONLY = ByServiceId
    }
}
