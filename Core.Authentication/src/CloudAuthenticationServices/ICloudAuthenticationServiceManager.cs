using System.Threading.Tasks;

namespace Core.Authentication.CloudAuthenticationServices
{
    /// <summary>
    /// 认证类型
    /// </summary>
    public enum CloudAuthenticationStatusType
    {
        Anonymous,

        OnPasswordLogin,

        PasswordLoggedIn
    }

    /// <summary>
    /// 云服务状态管理
    /// </summary>
    public interface ICloudAuthenticationServiceManager
    {
        /// <summary>
        /// 认证状态
        /// </summary>
        CloudAuthenticationStatusType AuthStatus { get; }

        /// <summary>
        /// 智云认证API
        /// </summary>
        IAuthApi AuthApiService { get; }

        /// <summary>
        /// 智云平台API
        /// </summary>
        IPlatformApi PlatformApiService { get; }

        /// <summary>
        /// 请求认证token
        /// </summary>
        /// <returns>Token</returns>
        Task<Model.Token> GetToken();

        /// <summary>
        /// EvraVel智云登录
        /// </summary>
        /// <param name="account">账户信息</param>
        /// <returns>Task</returns>
        Task<Model.Account> EvraVelLoginAsync(Model.Account account);

        /// <summary>
        /// SmartRockD账户登录
        /// </summary>
        /// <param name="account">账户信息</param>
        /// <returns>Task</returns>
        Task<Model.Account> SmartRockLoginAsync(Model.Account account);

        /// <summary>
        /// LanviNo账户登录
        /// </summary>
        /// <param name="account">账户信息</param>
        /// <returns>Task</returns>
        Task<Model.Account> LanviNoLoginAsync(Model.Account account);

        /// <summary>
        /// 请求设备信息
        /// </summary>
        /// <returns>Task</returns>
        Task<bool> SyncDeviceInformationAsync();

        /// <summary>
        /// 注销智云
        /// </summary>
        void LogoutSmartRockAsync();
    }
}
