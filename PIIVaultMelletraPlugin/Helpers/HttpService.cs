using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PIIVaultMelletraPlugin.Helpers
{
    /// <summary>
    /// PII Vault API client. Relative urls resolve against the environment's BaseApiUrl; bodies
    /// and replies are camelCase JSON, a reply being the ApiResponse envelope. It never throws: a
    /// failure comes back as an ApiResponse whose Error is set. Each call finishes its exchange
    /// before it returns its task, as the callers wait on the result right away.
    /// </summary>
    public class HttpService
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        // One client for every call, so a long transform reuses its connections; the token and
        // address go on each request.
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _token;
        private readonly PiiVaultEnvironment _environment;

        public HttpService(PiiVaultEnvironment environment) : this(null, environment)
        {
        }

        public HttpService(string token, PiiVaultEnvironment environment)
        {
            _token = token;
            _environment = environment;
        }

        public Task<ApiResponse<T>> GetAsync<T>(string url)
        {
            return SendAsync<T>(HttpMethod.Get, url, null);
        }

        public Task<ApiResponse<T>> PostAsync<T>(string url, object body)
        {
            return SendAsync<T>(HttpMethod.Post, url, body);
        }

        public Task<ApiResponse<T>> PutAsync<T>(string url, object body)
        {
            return SendAsync<T>(HttpMethod.Put, url, body);
        }

        private Task<ApiResponse<T>> SendAsync<T>(HttpMethod method, string url, object body)
        {
            var response = new ApiResponse<T>();
            try
            {
                // The login url is built absolute by TokenHelper; the others are paths.
                var address = url.Contains("://") ? url : _environment.BaseApiUrl.TrimEnd('/') + "/" + url.TrimStart('/');
                using (var request = new HttpRequestMessage(method, new Uri(address)))
                {
                    if (_token != null)
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                    if (body != null)
                        request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType(), JsonOptions), Encoding.UTF8, "application/json");

                    var sendTask = Client.SendAsync(request);
                    Task.WaitAll(new List<Task> { sendTask }.ToArray());
                    var reply = sendTask.Result;
                    var readTask = reply.Content.ReadAsStringAsync();
                    Task.WaitAll(new List<Task> { readTask }.ToArray());

                    response = JsonSerializer.Deserialize<ApiResponse<T>>(readTask.Result, JsonOptions) ?? response;
                    if (!reply.IsSuccessStatusCode && response.Error == null)
                        response.SetError(reply.StatusCode.ToString());
                }
            }
            catch (Exception exception)
            {
                // Task.WaitAll wraps the failure; the innermost exception says what went wrong.
                response = new ApiResponse<T>();
                response.SetError(exception.GetBaseException());
            }

            return Task.FromResult(response);
        }
    }
}
