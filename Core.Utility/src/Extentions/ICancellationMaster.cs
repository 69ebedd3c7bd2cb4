/*
 * Exposes a settable CancellationTokenSource that callers can cancel or replace.
 */
using Core.Utility.Properties;
using System.Threading;
namespace Core.Utility.Extentions
{
    public interface ICancellationMaster
    {
        CancellationTokenSource TokenSource { get; set; }
    }
}
