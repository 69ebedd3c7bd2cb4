using System;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Authentication.Model;

namespace Core.Authentication.Services
{
    /// <summary>
    /// 处理器工厂
    /// </summary>
    public interface IHttpMessageHandlerFactory
    {
        /// <summary>
        /// 生成处理器
        /// </summary>
        /// <param name="getToken">获取token</param>
        /// <param name="removeToken">删除token</param>
        /// <returns>HttpMessageHandler</returns>
        HttpMessageHandler GetHttpMessageHandler(Func<Task<Token>> getToken, Func<Task> removeToken);
    }
}
