/*
 * Declares the Refit client contract for cloud sync. Each method maps to a POST on a backend path:
 * the argument is sent as the request body and the reply is read into the return type. Three
 * product groups (SR, BR, SC) repeat the same request/response pair under different path prefixes.
 * The SC group adds three producer calls that share one path.
 */
namespace Core.DAL.APICloudServices
{
    using Refit;
    using System.Threading;
    using System.Threading.Tasks;
    using Core.DAL.JsonModel;

    /// <summary>
    /// Applies to every method: each call sends an Authorization header with the Bearer scheme and
    /// declares a gzip content encoding.
    /// </summary>
    [Headers("Authorization: Bearer", "Content-Encoding: gzip")]
    public interface ISyncApi
    {
        #region SR
        [Post("/backend/api/smartrock/v2/sync/request/")]
        Task<SyncRequestResult> SendSyncSRRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Response calls return the raw reply body as a string rather than a parsed model.
        /// </summary>
        [Post("/backend/api/smartrock/v2/sync/response/")]
        Task<string> SendSyncSRResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken));
        #endregion
        #region BR
        [Post("/backend/api/evravel/v2/sync/request/")]
        Task<SyncRequestResult> SendSyncBRRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken));

        [Post("/backend/api/evravel/v2/sync/response/")]
        Task<string> SendSyncBRResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken));
        #endregion
        #region SC
        [Post("/backend/api/lanvino/v2/sync/request/")]
        Task<SyncRequestResult> SendSyncSCRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken));

        [Post("/backend/api/lanvino/v2/sync/response/")]
        Task<string> SendSyncSCResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// All three producer calls post to the same path. Only the query flags differ, and they
        /// choose which parts the backend leaves out: mixes, producers, logos or plants.
        /// </summary>
        [Post("/backend/api/lanvino/v2/sync/producer/?no-mix-pull&no-logo")]
        Task<SyncProducerRequestResult> SendSyncProducersRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken));

        [Post("/backend/api/lanvino/v2/sync/producer/?no-producer-pull&no-logo")]
        Task<SyncProducerRequestResult> SendSyncProducerMixesRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken));

        [Post("/backend/api/lanvino/v2/sync/producer/?no-producer-pull&no-plant")]
        Task<SyncProducerRequestResult> SendSyncProducerLogoRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken));
        #endregion
    }
}
