/*
 * Holds the outcome of an HTTP API call: status, headers, reason phrase, success, cancellation and
 * error fields, and the raw body text. ApiResult<T> copies these from an ApiContentResult and
 * converts the body into a typed Data value.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace LorbeRo.Helpers
{
    public class BaseApiResult
    {
        public bool IsSuccessStatusCode { get; internal set; }
        public HttpStatusCode StatusCode { get; internal set; }
        public HttpResponseHeaders Headers { get; internal set; }
        public string ReasonPhrase { get; internal set; }
        public bool Success { get; internal set; }
        public bool Cancelled { get; internal set; }
        public string Error { get; internal set; }
    }
    public class ApiContentResult : BaseApiResult
    {
        public string Content { get; internal set; }
    }
    public class ApiResult<T> : ApiContentResult
    {
        public ApiResult()
        {

        }
        public ApiResult(ApiContentResult response, bool api = true)
        {
            Success = response.Success;
            Cancelled = response.Cancelled;
            Error = response.Error;
            Content = response.Content;
            IsSuccessStatusCode = response.IsSuccessStatusCode;
            StatusCode = response.StatusCode;
            Headers = response.Headers;
            ReasonPhrase = response.ReasonPhrase;
            // When api is true, Data is parsed from the JSON body only if Success is set. A failed
            // call leaves Data at default(T).
            if (Success & api)
            {
                Data = JsonConvert.DeserializeObject<T>(response.Content);
            }
            else if (!api)
            {
                // When api is false, the string body is cast directly to T. That works for T of
                // string or object and throws InvalidCastException for other types.
                Data = Cast<T>(response.Content);
            }
        }
        public T1 Cast<T1>(object value)
        {
            return (T1)value;
        }
        public T Data { get; set; }
    
    }
}
