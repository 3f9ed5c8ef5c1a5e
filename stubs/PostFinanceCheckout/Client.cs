// Stand-in for the PostFinanceCheckout SDK's client (PostFinanceCheckout.Client): configuration, responses,
// errors, and the HTTP calls that carry the application user id and a MAC of the request.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PostFinanceCheckout.Client
{
    public class Configuration
    {
        /// <summary>
        /// The environment variable that gives the service's base path, such as http://localhost:5081/api
        /// </summary>
        public const string BasePathVariable = "POSTFINANCECHECKOUT_BASEPATH";

        public Configuration(string applicationUserID, string authenticationKey)
        {
            ApplicationUserID = applicationUserID;
            AuthenticationKey = authenticationKey;
            BasePath = Environment.GetEnvironmentVariable(BasePathVariable);
        }

        public string ApplicationUserID { get; }
        public string AuthenticationKey { get; }
        public string BasePath { get; set; }
    }

    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, T data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }
        public T Data { get; }
    }

    /// <summary>
    /// A failed call; the error code is the HTTP status, 0 when the service cannot be reached
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    internal static class ApiClient
    {
        private static readonly HttpClient HttpClient = new();

        internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() },
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Sends a call to the service at the configuration's base path and reads its JSON answer
        /// </summary>
        internal static ApiResponse<T> Call<T>(Configuration configuration, HttpMethod method, string path, object body = null)
        {
            var content = body == null ? "" : JsonSerializer.Serialize(body, body.GetType(), JsonOptions);
            HttpResponseMessage response;
            try
            {
                var request = new HttpRequestMessage(method, new Uri(configuration.BasePath?.TrimEnd('/') + path));
                if (body != null)
                    request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                if (!string.IsNullOrEmpty(configuration.ApplicationUserID))
                    request.Headers.Add("X-Application-User-Id", configuration.ApplicationUserID);
                if (!string.IsNullOrEmpty(configuration.AuthenticationKey))
                    request.Headers.Add("X-Mac", Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(configuration.AuthenticationKey),
                        Encoding.UTF8.GetBytes($"{method} {path}\n{content}"))));
                response = HttpClient.Send(request);
            }
            catch (Exception e)
            {
                throw new ApiException(0, $"Error calling {path}: {e.Message}");
            }

            var answer = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            if (!response.IsSuccessStatusCode)
                throw new ApiException((int)response.StatusCode, $"Error calling {path}: {(int)response.StatusCode} {answer}");
            return new ApiResponse<T>((int)response.StatusCode, JsonSerializer.Deserialize<T>(answer, JsonOptions));
        }
    }
}

namespace PostFinanceCheckout.Service
{
    using PostFinanceCheckout.Client;
    using PostFinanceCheckout.Model;

    public class TransactionService
    {
        private readonly Configuration _configuration;

        public TransactionService(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Creates a transaction in the space
        /// </summary>
        public ApiResponse<Transaction> CreateWithHttpInfo(long? spaceId, TransactionCreate transaction) =>
            ApiClient.Call<Transaction>(_configuration, HttpMethod.Post, $"/transaction/create?spaceId={spaceId}", transaction);

        /// <summary>
        /// Reads a transaction of the space
        /// </summary>
        public Transaction Read(long? spaceId, long? id) =>
            ApiClient.Call<Transaction>(_configuration, HttpMethod.Get, $"/transaction/read?spaceId={spaceId}&id={id}").Data;
    }

    public class TransactionPaymentPageService
    {
        private readonly Configuration _configuration;

        public TransactionPaymentPageService(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Gets the URL of the page where the shopper pays the transaction
        /// </summary>
        public string PaymentPageUrl(long? spaceId, long? id) =>
            ApiClient.Call<string>(_configuration, HttpMethod.Get, $"/transaction-payment-page/payment-page-url?spaceId={spaceId}&id={id}").Data;
    }
}
