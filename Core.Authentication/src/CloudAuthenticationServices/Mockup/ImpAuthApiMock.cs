/*
 * Replaces the token request with a canned result: GetToken hands back whatever Token a caller has
 * put in userToken.
 */
using System.Threading.Tasks;
using Refit;
using System.Collections.Generic;
using Core.Authentication.Model;
using System.Net.Http;

namespace Core.Authentication.CloudAuthenticationServices.Mockup
{
    public class ImpAuthApiMock : IAuthApi
    {
        /// <summary>
        /// 用户token
        /// </summary>
        public Token userToken { get; set; }

        /// <summary>
        /// 请求token
        /// </summary>
        /// <param name="data">用户密码数据</param>
        /// <returns></returns>
        public async Task<Token> GetToken([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data)
        {
            // The credential dictionary is ignored, and while userToken is unset this yields null.
            return this.userToken;
        }
    }
}
