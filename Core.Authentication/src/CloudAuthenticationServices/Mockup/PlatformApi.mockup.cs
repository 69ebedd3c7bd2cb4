/*
 * Answers the platform API calls from preset properties instead of sending requests, through a
 * class nested inside ImpPlatformApi. Callers first assign userInfo and appInfo, and the matching
 * calls return those objects unchanged. The device update always reports an empty string. The
 * arguments and cancellation tokens are never read.
 */
using Core.Authentication.Model;
using Refit;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Authentication.CloudAuthenticationServices.Mockup
{
    /// <summary>
    /// 智云平台API
    /// </summary>
    public class ImpPlatformApi
    {
        /// <summary>
        /// mockup
        /// </summary>
        public class ImpPlatformApiMock : IPlatformApi
        {
            /// <summary>
            /// 用户信息
            /// </summary>
            public RequestLoggedInfoResult userInfo { get; set; }

            /// <summary>
            /// app信息
            /// </summary>
            public AppDetails appInfo { get; set; }

            /// <summary>
            /// 请求登录信息
            /// </summary>
            /// <param name="cancellationToken">取消请求令牌</param>
            /// <returns></returns>
            public async Task<RequestLoggedInfoResult> RequestLoggedInfo(CancellationToken cancellationToken = default(CancellationToken))
            {
                // Returns userInfo exactly as assigned, so the result is null until a caller sets
                // it.
                return this.userInfo;
            }

            /// <summary>
            /// 请求更新设备信息
            /// </summary>
            /// <param name="deviceApp">设备信息</param>
            /// <param name="cancellationToken">取消请求令牌</param>
            /// <returns></returns>
            public async Task<string> RequestUpdateDeviceInfo(DeviceApp deviceApp, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The device details are discarded, and callers always get an empty string as the
                // reply.
                return "";
            }

            /// <summary>
            /// 请求最新app更新信息
            /// </summary>
            /// <param name="appType">app类型</param>
            /// <param name="cancellationToken">取消请求令牌</param>
            /// <returns></returns>
            public async Task<AppDetails> RequestLatestAppVersion(int appType, CancellationToken cancellationToken = default(CancellationToken))
            {
                // appType plays no part here: every app type receives the same appInfo, or null if
                // it is unset.
                return this.appInfo;
            }
        }
    }
}
