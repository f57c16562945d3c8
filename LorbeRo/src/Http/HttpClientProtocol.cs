using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorbeRo
{
    /// <summary>
    /// Base of the upload clients: posts the parameters in the query string and the data as the raw
    /// body to BaseUrl + action.
    /// </summary>
    public abstract class HttpClientProtocol
    {
        public string BaseUrl { get; set; }

        public object UserState { get; set; }

        /// <summary>
        /// Raised once per request, whatever the status. Without handlers a non-2xx answer throws.
        /// </summary>
        public event EventHandler<RequestCompleteEventArgs> RequestComplete;

        protected virtual void OnPreparingRequest(HttpRequest request)
        {
        }

        protected async Task<HttpContentResponse> PostAsync(string action, IDictionary<string, object> parameters, ResponseData data)
        {
            var query = ToQuery(parameters);
            var request = new HttpRequest();
            // Runs before the HttpClient is built, so a Timeout the override sets is the one used.
            OnPreparingRequest(request);

            using (var client = new HttpClient { Timeout = request.Timeout })
            using (var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + action + (query.Length > 0 ? "?" + query : "")))
            {
                // Null data or null Content sends an empty body.
                message.Content = new ByteArrayContent(data?.Content ?? new byte[0]);
                foreach (var header in request.Headers)
                {
                    // No format checks; a content header name such as Content-Type is refused here
                    // and silently dropped.
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (var response = await client.SendAsync(message))
                {
                    var result = new HttpContentResponse { StatusCode = response.StatusCode, Content = await response.Content.ReadAsStringAsync() };
                    // Copied to a local so an unsubscribe between the check and the call cannot
                    // leave it null.
                    var handler = RequestComplete;
                    if (handler != null)
                    {
                        // With any handler attached, an error status does not throw; the handler
                        // must check StatusCode.
                        handler(this, new RequestCompleteEventArgs(UserState, result));
                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(string.Format("{0} ({1}): {2}", (int)result.StatusCode, result.StatusCode, result.Content));
                    }
                    return result;
                }
            }
        }

        internal static string ToQuery(IDictionary<string, object> parameters)
        {
            // An empty dictionary gives "", so PostAsync adds no "?". A null value becomes "key=".
            // E.g. {a: "x y"} gives "a=x%20y".
            return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
        }
    }

    /// <summary>
    /// What OnPreparingRequest may set before a request goes out.
    /// </summary>
    public class HttpRequest
    {
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void AddHeader(string name, string value)
        {
            Headers[name] = value;
        }
    }

    public class ResponseData
    {
        public byte[] Content { get; set; }
    }

    public class HttpContentResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Content { get; set; }
    }

    public class RequestCompleteEventArgs : EventArgs
    {
        public RequestCompleteEventArgs(object userState, HttpContentResponse httpResponse)
        {
            UserState = userState;
            HttpResponse = httpResponse;
        }

        public object UserState { get; }

        public HttpContentResponse HttpResponse { get; }
    }
}
