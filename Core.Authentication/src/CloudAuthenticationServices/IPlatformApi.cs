using System.Threading.Tasks;
using Refit;
using Core.Authentication.Model;
using System.Threading;

namespace Core.Authentication.CloudAuthenticationServices
{
    /// <summary>
    /// 智云平台API 接口定义
    /// </summary>
    [Headers("Authorization: Bearer")]
    public interface IPlatformApi
    {
        /// <summary>
        /// 请求用户登录信息
        /// </summary>
        /// <returns></returns>
        [Get(@"/backend/api/platform/users/me/")]
        Task<RequestLoggedInfoResult> RequestLoggedInfo(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 请求同步设备信息
        /// </summary>
        /// <param name="body">当前设备号和登录时间</param>
        /// <returns></returns>
        [Post(@"/backend/api/platform/device/update/")]
        Task<string> RequestUpdateDeviceInfo(DeviceApp body, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 请求app版本详情
        /// </summary>
        /// <param name="appType">设备类型</param>
        /// <returns></returns>
        [Get(@"/backend/api/platform/latest_app_version/?type={appType}")]
        Task<AppDetails> RequestLatestAppVersion(int appType, CancellationToken cancellationToken = default(CancellationToken));
    }
}
