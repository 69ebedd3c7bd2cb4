/*
 * Supplies HTTP handlers that authenticate requests, passing on the callbacks that fetch a token
 * and remove it; each call builds a new handler.
 */
using Core.Authentication.Model;
using Core.Authentication.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SharedCode.Utility.Services
{
    public class HttpMessageHandlerFactory : IHttpMessageHandlerFactory
    {
        public HttpMessageHandler GetHttpMessageHandler(Func<Task<Token>> getToken,Func<Task> removeToken) {

            return new AuthenticatedHttpClientHandler(getToken, removeToken);
            
        }
    }
}
