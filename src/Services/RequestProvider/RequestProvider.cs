/*
 * Wraps one process-wide HttpClient for JSON calls. GetAsync, PostAsync and DeleteAsync each build
 * a request and pass it to SendAsync. SendAsync adds an Accept header and an optional bearer
 * token, and throws on any non-success status. GET and POST then deserialize the response body
 * into the requested type with Newtonsoft.Json.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace NordaVio.Mobile.Services.RequestProvider
{
    public class RequestProvider
    {
        /// <summary>
        /// Static, so every RequestProvider instance reuses the same client and its connections,
        /// including the fresh ones the data stores create for each call.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public async Task<TResult> GetAsync<TResult>(string uri, string token = "")
        {
            var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, uri), token);
            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The posted object and the result share TResult, so the caller gets back the server's
        /// JSON read as the same type it sent.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(string uri, TResult data, string token = "")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
            };
            var response = await SendAsync(request, token);
            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
        }

        public async Task DeleteAsync(string uri, string token = "")
        {
            await SendAsync(new HttpRequestMessage(HttpMethod.Delete, uri), token);
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, string token)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // With the empty default token, no Authorization header is sent.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            var response = await Client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {request.Method} {request.RequestUri}");
            }
            return response;
        }
    }
}
