/*
 * WebClient whose requests time out after five seconds and revalidate any cached copy with the
 * server before using it.
 */
using System;
using System.Net;
using System.Net.Cache;

namespace Mosaic
{
    class NoCacheWebClient : WebClient
    {
        public const int RetryLimit = 5;

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            // Timeout is in milliseconds, so 1000 * 5 gives 5000.
            request.Timeout = 1000 * 5;
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);
            return request;
        }
    }
}
