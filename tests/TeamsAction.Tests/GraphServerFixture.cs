/*
 * Runs one local Graph and sign-in server per test collection over a new temporary folder, where
 * team and channel folders on disk make up the content. It routes the plug-in to that server
 * through the TEAMS_GRAPH_URL and TEAMS_LOGIN_URL process variables. SignInAsync walks the
 * authorization-code exchange over HTTP and fills a TeamsActionImpl with the returned tokens.
 * CreateActionAsync adds a channel destination to that, and Reload sends an action through Save
 * and ActionFactory.Create. Dispose stops the server and deletes the folder, and ScannedFile
 * supplies queued files with an optional RelativeDir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeamsAction.Tests
{
    /// <summary>
    /// Starts the Graph and sign-in stand-in on a loopback port over a new folder, and points the
    /// plug-in at it through TEAMS_GRAPH_URL and TEAMS_LOGIN_URL.
    /// </summary>
    public sealed class GraphServerFixture : IDisposable
    {
        /// <summary>
        /// The server is started with this user name, and BrowseTests expects
        /// GetUserEmailAddressAsync to return it.
        /// </summary>
        public const string UserName = "scanner@example.com";
        /// <summary>
        /// Both the authorize request and the token request send this value, because the OAuth code
        /// exchange has to repeat the redirect address used when the code was issued.
        /// </summary>
        private const string RedirectUri = "https://login.live.com/oauth20_desktop.srf";

        public GraphServerFixture()
        {
            // A new GUID-named folder for each fixture keeps channel folders from earlier runs out
            // of the listings.
            Root = Path.Combine(Path.GetTempPath(), "graph-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Server = new GraphServer.GraphServer(Root, FreePort(), UserName);
            Server.Start();
            // These variables are process-wide, so the assembly attribute above turns off parallel
            // tests and no test sees them change during its run.
            Environment.SetEnvironmentVariable("TEAMS_GRAPH_URL", Server.GraphUrl);
            Environment.SetEnvironmentVariable("TEAMS_LOGIN_URL", Server.LoginUrl);
        }

        public string Root { get; }

        public GraphServer.GraphServer Server { get; }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port. Stopping the listener frees
            // the port again for the server, although nothing holds it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Makes a channel folder on the server's disk and returns its path.</summary>
        public string Channel(string team, string channel)
        {
            // CreateDirectory also makes the team folder, and it succeeds if the folder already
            // exists, so calling it again for the same channel is harmless.
            return Directory.CreateDirectory(Path.Combine(Root, team, channel)).FullName;
        }

        /// <summary>
        /// Signs in as LoginWindow does: authorize hands a code to the redirect address, and the
        /// code is exchanged for tokens.
        /// </summary>
        public async Task<TeamsActionImpl> SignInAsync()
        {
            // Redirects are turned off so that the redirect response and its Location header can
            // be read instead of being followed.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })) {
                var redirect = await http.GetAsync(Server.LoginUrl + "/authorize?client_id=test&response_type=code&redirect_uri=" + RedirectUri);
                // The authorization code comes back as the "code" query option of the redirect
                // address.
                string code = UrlHelper.GetQueryOptions(redirect.Headers.Location)["code"];
                var payload = new Dictionary<string, string> {
                    { "client_id", "test" }, { "redirect_uri", RedirectUri }, { "code", code }, { "grant_type", "authorization_code" } };
                var response = await http.PostAsync(Server.LoginUrl + "/token", new FormUrlEncodedContent(payload));
                JObject tokens = JObject.Parse(await response.Content.ReadAsStringAsync());
                // The four fields are filled from the token response's access_token, token_type
                // and refresh_token plus the code itself, and SettingsTests checks that these are
                // the values Save encrypts.
                var action = new TeamsActionImpl {
                    AccessToken = (string)tokens["access_token"],
                    TokenType = (string)tokens["token_type"],
                    RefreshToken = (string)tokens["refresh_token"],
                    Code = code
                };
                // The Graph client is built from the token type and access token just set, and the
                // browse calls go through it.
                action.graphServiceClient = action.CreateClient(action.TokenType, action.AccessToken);
                return action;
            }
        }

        /// <summary>
        /// A signed-in action whose destination is the channel's files folder, saved with Save and
        /// loaded by ActionFactory as the host does.
        /// </summary>
        public async Task<TeamsActionImpl> CreateActionAsync(string team, string channel)
        {
            // Makes sure the channel folder exists before its files folder is looked up.
            Channel(team, channel);
            TeamsActionImpl action = await SignInAsync();
            FolderInfo folder = await action.GetFilesFolderAsync(CancellationToken.None, new TeamInfo(team, team), new ChannelInfo(channel, channel));
            action.GroupId = team;
            action.ChannelId = channel;
            action.DriveId = folder.DriveId;
            action.ItemId = folder.Id;
            // The returned copy carries only what Save wrote and the factory read back, as a
            // host-loaded action would.
            return Reload(action);
        }

        public static TeamsActionImpl Reload(TeamsActionImpl action)
        {
            // GetTempFileName creates an empty file with a unique name for Save to write into.
            string settings = Path.GetTempFileName();
            action.Save(settings);
            // The cast holds for this type id; SettingsTests shows that an unknown id gives null
            // instead.
            return (TeamsActionImpl)new ActionFactory().Create(ActionFactory.TeamsActionGuid, settings);
        }

        public void Dispose()
        {
            // The server is stopped before Root is deleted, so it no longer answers from a folder
            // that is being removed.
            Server.Stop();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The name "graph" ties every class marked [Collection("graph")] to the one shared
    /// GraphServerFixture.
    /// </summary>
    [CollectionDefinition("graph")]
    public class GraphCollection : ICollectionFixture<GraphServerFixture>
    {
    }

    /// <summary>A scanned file as the host queues it.</summary>
    public class ScannedFile : IFileInfo
    {
        public ScannedFile(string fileName, string relativeDir = null)
        {
            FileName = fileName;
            RelativeDir = relativeDir;
        }

        public string FileName { get; }

        public string RelativeDir { get; }

        public object GetProperty(string name)
        {
            // Only "RelativeDir" is answered, and any other name gives null; UploadTests passes
            // "sub" to place a file in a subfolder of the channel.
            return name == "RelativeDir" ? RelativeDir : null;
        }
    }
}
