/*
 * Gives implementers such as IBLEDevice a settable CancellationTokenSource property.
 */
using System.Threading;

namespace Core.BLE.Services.Mock
{
    public interface ICancellationMaster
    {
        CancellationTokenSource TokenSource { get; set; }
    }
}
