/*
 * Stand-in for the Microsoft Graph client library: the v3/v4 request-builder API that the plug-ins
 * call. The real Microsoft.Graph 4.54.0 needs Microsoft.Graph.Core 2.x, which no package registry
 * here serves, and Microsoft.Graph 5.x/6.x is another API. This holds only the members the
 * plug-ins call, written from those callers, and does real HTTP with HttpClient and
 * Newtonsoft.Json against the base URL the client was built with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>Runs the given delegate on every request the client sends.</summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            this.authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate(request);
        }
    }

    /// <summary>
    /// A non-success status has no inner exception; a failed connection carries the
    /// HttpRequestException as its inner exception.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>JSON as Graph writes it: camelCase names, nulls left out.</summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        };

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(this, BaseUrl + "/me");

        public Indexer<TeamRequestBuilder> Teams => new Indexer<TeamRequestBuilder>(id => new TeamRequestBuilder(this, BaseUrl + "/teams/" + Uri.EscapeDataString(id)));

        public Indexer<DriveRequestBuilder> Drives => new Indexer<DriveRequestBuilder>(id => new DriveRequestBuilder(this, BaseUrl + "/drives/" + Uri.EscapeDataString(id)));

        internal static HttpContent ToJson(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value, JsonSettings), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// A collection comes from the response's "value" array, anything else from the whole
        /// body.
        /// </summary>
        internal static T FromJson<T>(string body)
        {
            if (typeof(IEnumerable).IsAssignableFrom(typeof(T))) {
                return JObject.Parse(body)["value"].ToObject<T>(JsonSerializer.Create(JsonSettings));
            }
            return JsonConvert.DeserializeObject<T>(body, JsonSettings);
        }

        /// <summary>
        /// Sends one request, signed by the provider when one is given, and returns the response
        /// body. A cancelled token surfaces as OperationCanceledException.
        /// </summary>
        internal static async Task<string> SendAsync(IAuthenticationProvider provider, HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, url) { Content = content }) {
                if (provider != null) {
                    await provider.AuthenticateRequestAsync(request);
                }
                HttpResponseMessage response;
                try {
                    response = await Http.SendAsync(request, cancellationToken);
                } catch (HttpRequestException e) {
                    throw new ServiceException(e.Message, e);
                }
                using (response) {
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) {
                        throw new ServiceException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
                    }
                    return body;
                }
            }
        }
    }

    public class Indexer<T>
    {
        private readonly Func<string, T> create;

        internal Indexer(Func<string, T> create)
        {
            this.create = create;
        }

        public T this[string id] => create(id);
    }

    /// <summary>Addresses one resource of the client's service.</summary>
    public class RequestBuilder
    {
        internal RequestBuilder(GraphServiceClient client, string requestUrl)
        {
            Client = client;
            RequestUrl = requestUrl;
        }

        public GraphServiceClient Client { get; }

        public string RequestUrl { get; }
    }

    /// <summary>A resource whose Request() gives the calls on it, answering with T.</summary>
    public class RequestBuilder<T> : RequestBuilder
    {
        internal RequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public GraphRequest<T> Request()
        {
            return new GraphRequest<T>(Client, RequestUrl);
        }
    }

    public class GraphRequest<T>
    {
        private readonly GraphServiceClient client;
        private readonly string requestUrl;

        internal GraphRequest(GraphServiceClient client, string requestUrl)
        {
            this.client = client;
            this.requestUrl = requestUrl;
        }

        public Task<T> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<T>(HttpMethod.Get, null, cancellationToken);
        }

        public Task<T> PostAsync()
        {
            return SendAsync<T>(HttpMethod.Post, null, CancellationToken.None);
        }

        /// <summary>Posts a new item to a collection.</summary>
        public Task<TItem> AddAsync<TItem>(TItem item)
        {
            return SendAsync<TItem>(HttpMethod.Post, GraphServiceClient.ToJson(item), CancellationToken.None);
        }

        public Task<TItem> PutAsync<TItem>(Stream content)
        {
            return SendAsync<TItem>(HttpMethod.Put, new StreamContent(content), CancellationToken.None);
        }

        private async Task<TResult> SendAsync<TResult>(HttpMethod method, HttpContent content, CancellationToken cancellationToken)
        {
            string body = await GraphServiceClient.SendAsync(client.AuthenticationProvider, method, requestUrl, content, cancellationToken);
            return GraphServiceClient.FromJson<TResult>(body);
        }
    }

    public class UserRequestBuilder : RequestBuilder<User>
    {
        internal UserRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public RequestBuilder<List<Team>> JoinedTeams => new RequestBuilder<List<Team>>(Client, RequestUrl + "/joinedTeams");
    }

    public class TeamRequestBuilder : RequestBuilder
    {
        internal TeamRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public RequestBuilder<List<Channel>> Channels => new RequestBuilder<List<Channel>>(Client, RequestUrl + "/channels");
    }

    public class DriveRequestBuilder : RequestBuilder
    {
        internal DriveRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public Indexer<IDriveItemRequestBuilder> Items => new Indexer<IDriveItemRequestBuilder>(id => new DriveItemRequestBuilder(Client, RequestUrl + "/items/" + Uri.EscapeDataString(id)));
    }

    public interface IDriveItemRequestBuilder
    {
        GraphRequest<DriveItem> Request();

        RequestBuilder<DriveItemChildrenCollectionPage> Children { get; }

        RequestBuilder<DriveItem> Content { get; }

        IDriveItemRequestBuilder ItemWithPath(string path);

        RequestBuilder<UploadSession> CreateUploadSession();
    }

    public class DriveItemRequestBuilder : RequestBuilder<DriveItem>, IDriveItemRequestBuilder
    {
        internal DriveItemRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public RequestBuilder<DriveItemChildrenCollectionPage> Children => new RequestBuilder<DriveItemChildrenCollectionPage>(Client, RequestUrl + "/children");

        public RequestBuilder<DriveItem> Content => new RequestBuilder<DriveItem>(Client, RequestUrl + "/content");

        /// <summary>The item at a name below this one: {item}:/{name}:</summary>
        public IDriveItemRequestBuilder ItemWithPath(string path)
        {
            return new DriveItemRequestBuilder(Client, RequestUrl + ":/" + Uri.EscapeDataString(path) + ":");
        }

        public RequestBuilder<UploadSession> CreateUploadSession()
        {
            return new RequestBuilder<UploadSession>(Client, RequestUrl + "/createUploadSession");
        }
    }

    public interface IDriveItemChildrenCollectionPage : IList<DriveItem>
    {
    }

    public class DriveItemChildrenCollectionPage : List<DriveItem>, IDriveItemChildrenCollectionPage
    {
    }
}
