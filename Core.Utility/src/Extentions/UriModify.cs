/*
 * Appends query parameters to a URI, choosing the joining character from what the URI already
 * contains.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Core.Utility.Extentions
{
    public static class UriModify
    {
        /// <summary>
        /// Expands the Uri by additional query parameters
        /// </summary>
        /// <param name="uri">Uri.</param>
        /// <param name="queryParameters">Query parameters.</param>
        public static Uri AddParameters(this Uri uri, IDictionary<string, string> queryParameters = null)
        {
            if (queryParameters == null)
                return uri;

            var query = new StringBuilder();

            var uriString = uri.ToString();

            // Without a ?, the new part starts a query. When a query exists and does not already
            // end in ? or &, an & joins the new part.
            if (!uriString.Contains("?"))
                query.Append("?");
            else if (!uriString.EndsWith("?") && !uriString.EndsWith("&"))
                query.Append("&");
           
            // Keys and values go in unescaped: {a:1, b:2} added to /p gives /p?a=1&b=2.
            foreach (var parameter in queryParameters)
                query.AppendFormat("{0}={1}&", parameter.Key, parameter.Value);

            // Removes the trailing &, or a lone ? or & when the dictionary is empty. When the URI
            // already ends in ? or & and the dictionary is empty, nothing was added and nothing is
            // removed.
            if (query.Length > 0)
                query.Length--;

            // Keeps the original kind, so relative URIs stay relative.
            var kind = uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative;
            return new Uri(string.Format("{0}{1}", uriString, query.ToString()), kind);
        }
    }
}
