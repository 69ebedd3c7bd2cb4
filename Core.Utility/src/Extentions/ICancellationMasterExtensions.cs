/*
 * Helpers for objects that hold a shared CancellationTokenSource: link it with another token,
 * cancel it, or replace it with a fresh one.
 */
using System;
using System.Threading;

namespace Core.Utility.Extentions
{
    public static class ICancellationMasterExtensions
    {
        /// <summary>
        /// Returns a new <see cref="CancellationTokenSource"/> that observes <see cref="ICancellationMaster.TokenSource"/>
        /// and another specified <see cref="CancellationToken"/>.
        /// </summary>
        public static CancellationTokenSource GetCombinedSource(this ICancellationMaster cancellationMaster, CancellationToken token)
        {
            // The linked source cancels when either token cancels, and the caller must dispose it.
            // A null or already disposed TokenSource throws here, and the method returns null
            // instead.
            try
            {
                return CancellationTokenSource.CreateLinkedTokenSource(cancellationMaster.TokenSource.Token, token);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return null;
            }
        }

        public static void CancelEverything(this ICancellationMaster cancellationMaster)
        {
            // Cancel runs before Dispose because cancelling a disposed source throws. Setting the
            // field to null afterwards makes repeat calls do nothing.
            cancellationMaster.TokenSource?.Cancel();
            cancellationMaster.TokenSource?.Dispose();
            cancellationMaster.TokenSource = null;
        }

        public static void CancelEverythingAndReInitialize(this ICancellationMaster cancellationMaster)
        {
            cancellationMaster.CancelEverything();
            // A fresh source lets later GetCombinedSource calls work again after everything was
            // cancelled.
            cancellationMaster.TokenSource = new CancellationTokenSource();

        }

    }
}
