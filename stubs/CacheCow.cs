// Stand-in for CacheCow, which is not served here: only what src/Program.cs uses.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CacheCow.Common;

namespace CacheCow.Common
{
    public record CacheKey(Uri Uri);
}

namespace CacheCow.Client
{
    public interface ICacheStore : IDisposable
    {
        Task AddOrUpdateAsync(CacheKey key, HttpResponseMessage response);
        Task ClearAsync();
        Task<HttpResponseMessage> GetValueAsync(CacheKey key);
        Task<bool> TryRemoveAsync(CacheKey key);
    }

    public class CachingHandler(ICacheStore store) : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// Unlike CacheCow's CachingHandler, which honours Cache-Control and freshness and may
        /// revalidate, this stub returns any stored response as is and stores every fetched
        /// response.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var key = new CacheKey(request.RequestUri);
            var response = await store.GetValueAsync(key);
            if (response != null)
                return response;

            response = await base.SendAsync(request, cancellationToken);
            await response.Content.LoadIntoBufferAsync();
            await store.AddOrUpdateAsync(key, response);
            return response;
        }
    }

    public static class CacheStoreExtensions
    {
        public static HttpClient CreateClient(this ICacheStore store) => new HttpClient(new CachingHandler(store));
    }

    public class MessageContentHttpMessageSerializer
    {
        public Task SerializeAsync(HttpResponseMessage response, Stream stream) => new HttpMessageContent(response).CopyToAsync(stream);

        public Task<HttpResponseMessage> DeserializeToResponseAsync(Stream stream) =>
            new StreamContent(stream) { Headers = { ContentType = MediaTypeHeaderValue.Parse("application/http; msgtype=response") } }.ReadAsHttpResponseMessageAsync();
    }
}
