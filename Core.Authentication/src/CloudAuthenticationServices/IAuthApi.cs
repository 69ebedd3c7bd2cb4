using System.Threading.Tasks;
using Refit;
using System.Collections.Generic;
using Core.Authentication.Model;

namespace Core.Authentication.CloudAuthenticationServices
{
    /// <summary>
    /// 智云登录API 接口
    /// </summary>
    public interface IAuthApi
    {
        /// <summary>
        /// 智云登录请求
        /// </summary>
        /// <param name="data">用户密码数据 client_id: xxx，grant_type: password, password username </param>
        /// <returns></returns>
        [Post(@"/backend/api/oauth/token/")]
        Task<Token> GetToken([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data);
    }
}
