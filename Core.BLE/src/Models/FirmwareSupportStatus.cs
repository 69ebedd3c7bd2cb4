/*
 * Firmware compatibility result; FirmwareTooOld and FirmwareTooNew alias OldUnsupported and
 * NewUnsupported.
 */
namespace Core.BLE.Models
{
    public enum FirmwareSupportStatus
    {
		Supported = 0,
		OldUnsupported = 1,
		NewUnsupported = 2,
		FirmwareTooOld = OldUnsupported,
		FirmwareTooNew = NewUnsupported
	}
}
