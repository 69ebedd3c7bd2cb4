/*
 * Extension methods that manage an object's shared CancellationTokenSource: link it with another
 * token, cancel and dispose it, or replace it.
 */
namespace Core.BLE.Services.Mock
{
    public static class ICancellationMasterExtensions
    {
        /// <summary>
        /// The linked source cancels when either the master's source or the given token cancels.
        /// The caller owns the returned source. TokenSource must not be null, so after
        /// CancelEverything this throws until the source is reinitialized.
        /// </summary>
        public static System.Threading.CancellationTokenSource GetCombinedSource(this ICancellationMaster cancellationMaster, System.Threading.CancellationToken token)
        {
            return System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationMaster.TokenSource.Token, token);
        }

        /// <summary>
        /// Null-safe. The property is cleared after Dispose so no caller keeps using a disposed
        /// source.
        /// </summary>
        public static void CancelEverything(this ICancellationMaster cancellationMaster)
        {
            cancellationMaster.TokenSource?.Cancel();
            cancellationMaster.TokenSource?.Dispose();

            cancellationMaster.TokenSource = null;
        }

        public static void CancelEverythingAndReInitialize(this ICancellationMaster cancellationMaster)
        {
            CancelEverything(cancellationMaster);

            cancellationMaster.TokenSource = new System.Threading.CancellationTokenSource();
        }
    }
}
