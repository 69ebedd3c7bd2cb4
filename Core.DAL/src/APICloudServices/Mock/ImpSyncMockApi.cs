/*
 * Stands in for ISyncApi without any network traffic. Each request call first compares the
 * caller's token with the one from the cloud authentication service. It then stores its argument
 * in a public field for later inspection and returns a preset result. The SR and SC request calls
 * share continueCount and returnCount to script paging through preset lists. The BR calls throw
 * NotImplementedException.
 */
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL.JsonModel;
using Core.Utility;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Core.DAL.APICloudServices.Mock
{
	public class ImpSyncMockApi : ISyncApi
	{
		public SyncRequest SendSyncSRRequestData; public SyncResponse SendSyncSRResponseData;
		public SyncRequest SendSyncSCRequestData; public SyncResponse SendSyncSCResponseData;
		public SyncProducerRequest SendSyncSCProducerRequestData; public SyncResponse SendSyncSCProducerResponseData;

		public SyncRequestResult SyncRequestResultSR { get; set; }
		public SyncRequestResult SyncRequestResultSC { get; set; }
		public SyncProducerRequestResult SyncRequestResultSCProducer { get; set; }

		public List<SyncRequestResult> SyncRequestResultSRList { get; set; }
		public List<SyncRequestResult> SyncRequestResultSCList { get; set; }
		public List<SyncProducerRequestResult> SyncRequestResultSCProducerList { get; set; }

		/// <summary>
		/// Must be set before any request call, because validateToken reads its AccessToken.
		/// </summary>
		public Token userToken { get; set; }

		/// <summary>
		/// Gets the current token through ServiceLocator and compares AccessToken strings. It
		/// throws InvalidTokenException on a mismatch, so the caller's call fails before any data
		/// is recorded.
		/// </summary>
		public async Task validateToken()
		{
			var realToken = await ServiceLocator.GetService<ICloudAuthenticationServiceManager>().GetToken();
			if (realToken.AccessToken != userToken.AccessToken)
			{
				throw new Utility.Exceptions.InvalidTokenException();
			}
		}

		/// <summary>
		/// The number of pages still to be returned with HasMore true. Both counters are shared by
		/// SR and SC, so mixing the two calls draws from the same sequence.
		/// </summary>
		public int continueCount = 0;
		public int returnCount = 0;

		#region SR
		public async Task<SyncRequestResult> SendSyncSRRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			await validateToken();
			// Example: continueCount 2 with a three-entry list. Call 1 returns entry 0 with
			// HasMore true, and the counters become 1 and 1. Call 2 returns entry 1, and the
			// counters become 0 and 2. Call 3 returns entry 2 with HasMore false. Later calls keep
			// returning entry 2.
			if (continueCount == 0)
			{
				SendSyncSRRequestData = data;
				// With no list, the single preset SyncRequestResultSR is used, so it must be set.
				if (SyncRequestResultSRList == null)
				{
					SyncRequestResultSR.HasMore = false;
					return SyncRequestResultSR;
				}
				else
				{
					// The last page does not advance returnCount, so repeated calls keep returning
					// the same entry.
					SyncRequestResultSRList[returnCount].HasMore = false;
					return SyncRequestResultSRList[returnCount];
				}
			}
			else
			{
				SendSyncSRRequestData = data;
				// This branch needs the list to be set and to hold at least continueCount + 1
				// entries from returnCount onward.
				var returnData = SyncRequestResultSRList[returnCount];
				returnData.HasMore = true;
				returnCount = returnCount + 1;
				continueCount--;
				return returnData;
			}
		}

		/// <summary>
		/// Skips the token check, records the payload and returns the literal text "null".
		/// </summary>
		public async Task<string> SendSyncSRResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken))
		{
			SendSyncSRResponseData = data;
			return "null";
		}
		#endregion
		#region SC
		/// <summary>
		/// Mirrors SendSyncSRRequest using the SC fields and the same shared counters.
		/// </summary>
		public async Task<SyncRequestResult> SendSyncSCRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			await validateToken();
			if (continueCount == 0)
			{
				SendSyncSCRequestData = data;
				if (SyncRequestResultSCList == null)
				{
					SyncRequestResultSC.HasMore = false;
					return SyncRequestResultSC;
				}
				else
				{
					SyncRequestResultSCList[returnCount].HasMore = false;
					return SyncRequestResultSCList[returnCount];
				}
			}
			else
			{
				SendSyncSCRequestData = data;
				var returnData = SyncRequestResultSCList[returnCount];
				returnData.HasMore = true;
				returnCount = returnCount + 1;
				continueCount--;
				return returnData;
			}
		}

		public async Task<string> SendSyncSCResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken))
		{
			SendSyncSCResponseData = data;
			return "null";
		}
		#endregion
		#region SCP
		/// <summary>
		/// All three producer calls overwrite the same capture field and return the same preset
		/// result, whatever their query flags.
		/// </summary>
		public async Task<SyncProducerRequestResult> SendSyncProducersRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			await validateToken();
			SendSyncSCProducerRequestData = data;
			return SyncRequestResultSCProducer;
		}
		public async Task<SyncProducerRequestResult> SendSyncProducerMixesRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			await validateToken();
			SendSyncSCProducerRequestData = data;
			return SyncRequestResultSCProducer;
		}

		public async Task<SyncProducerRequestResult> SendSyncProducerLogoRequest(SyncProducerRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			await validateToken();
			SendSyncSCProducerRequestData = data;
			return SyncRequestResultSCProducer;
		}
		#endregion

		#region Not work
		/// <summary>
		/// The BR calls are not modelled by this mock and throw when called.
		/// </summary>
		public Task<SyncRequestResult> SendSyncBRRequest(SyncRequest data, CancellationToken cancellationToken = default(CancellationToken))
		{
			throw new System.NotImplementedException();
		}


		public Task<string> SendSyncBRResponse(SyncResponse data, CancellationToken cancellationToken = default(CancellationToken))
		{
			throw new System.NotImplementedException();
		}
		#endregion
	}
}
