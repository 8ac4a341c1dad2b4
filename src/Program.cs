/*
 * Sends one GET request through an HttpClient built around a cache store that keeps nothing. When
 * a response reaches the store, the store serializes it into memory, reads it back and prints both
 * copies. The URL comes from the first argument or defaults to Google, and the program waits for
 * Enter before exiting.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CacheCow.Client;
using CacheCow.Common;

namespace CacheCowCrashRepro
{
    class Program
    {
        private static async Task Main(string[] args)
        {
            try
            {
                HttpClient client = new TestCacheStore().CreateClient();

                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(args.Length > 0 ? args[0] : "https://google.com"));
                var response = await client.SendAsync(request);

                Console.WriteLine(response);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("Press any key");
                Console.ReadLine();
                // Rethrowing after the pause lets the user read the message before the exception
                // ends the process.
                throw;
            }

            Console.WriteLine("Press any key");
            Console.ReadLine();
        }
    }

    class TestCacheStore : ICacheStore
    {
        private MessageContentHttpMessageSerializer serializer = new MessageContentHttpMessageSerializer();

        public async Task AddOrUpdateAsync(CacheKey key, HttpResponseMessage response)
        {
            Console.WriteLine(response);

            MemoryStream memStream = new MemoryStream();
            await serializer.SerializeAsync(response, memStream);
            // Rewinding is required, or deserialization would start at the stream's end and find
            // no data.
            memStream.Position = 0;

            HttpResponseMessage test = await serializer.DeserializeToResponseAsync(memStream);
            Console.WriteLine(test);
        }

        public async Task ClearAsync()
        {
        }

        public void Dispose()
        {
        }

        public async Task<HttpResponseMessage> GetValueAsync(CacheKey key)
        {
            // No entry is ever returned, so lookups find nothing stored.
            return null;
        }

        public async Task<bool> TryRemoveAsync(CacheKey key)
        {
            return false;
        }
    }
}
