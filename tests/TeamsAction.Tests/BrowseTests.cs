/*
 * Checks the browse calls of TeamsActionImpl against the fixture's local Graph server, whose
 * answers are built from folders under the fixture's Root: Root/team/channel makes a channel, and
 * the files inside it are the channel's files. One test makes folders on disk and compares each
 * browse result with them. Another expects an unknown team to end in the sign-in-again message.
 * The third points a new client at a port whose server was stopped and expects the network
 * message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mivolix.DocumentCapture.Action;
using TeamsAction.Properties;
using Xunit;

namespace TeamsAction.Tests
{
    /// <summary>
    /// Joins the "graph" collection, so these tests share one fixture instance, its server and its
    /// Root folder.
    /// </summary>
    [Collection("graph")]
    public class BrowseTests
    {
        private readonly GraphServerFixture graph;

        public BrowseTests(GraphServerFixture graph)
        {
            this.graph = graph;
        }

        [Fact]
        public async Task BrowseCallsReturnWhatIsOnTheServersDisk()
        {
            string art = graph.Channel("Design", "Art");
            graph.Channel("Design", "General");
            Directory.CreateDirectory(Path.Combine(art, "Drafts"));
            File.WriteAllText(Path.Combine(art, "logo.pdf"), "logo");
            // Reload sends the signed-in action through Save and ActionFactory, so the calls come
            // from an action loaded the way the host loads one.
            TeamsActionImpl action = GraphServerFixture.Reload(await graph.SignInAsync());
            var team = new TeamInfo("Design", "Design");

            Assert.Equal(GraphServerFixture.UserName, await action.GetUserEmailAddressAsync());
            Assert.Contains("Design", (await action.GetJoinedTeamsAsync()).Select(t => t.DisplayName));
            // Sorted before comparing so the test does not rest on the order in which the server
            // lists folders.
            Assert.Equal(new[] { "Art", "General" }, (await action.GetChannelsAsync(CancellationToken.None, team)).Select(c => c.Id).OrderBy(id => id));
            FolderInfo folder = await action.GetFilesFolderAsync(CancellationToken.None, team, new ChannelInfo("Art", "Art"));
            // The files folder is expected to take its display name from the channel folder and
            // its drive id from the team folder.
            Assert.Equal(new[] { "Art", "Design" }, new[] { folder.DisplayName, folder.DriveId });
            var children = await action.GetChildrenAsync(CancellationToken.None, folder.DriveId, folder.Id);
            // Turning each child into "name folder" or "name file" lets one comparison check both
            // the names and the kinds.
            Assert.Equal(new[] { "Drafts folder", "logo.pdf file" }, children.Select(item => item.Name + (item.Folder != null ? " folder" : item.File != null ? " file" : "")));
        }

        [Fact]
        public async Task UnknownTeamAsksToSignInAgain()
        {
            TeamsActionImpl action = await graph.SignInAsync();

            // xUnit's ThrowsAsync<Exception> wants exactly Exception, not a subclass, so a wrapped
            // HttpRequestException would fail here.
            var e = await Assert.ThrowsAsync<Exception>(() => action.GetChannelsAsync(CancellationToken.None, new TeamInfo("Nobody", "Nobody")));

            Assert.Contains(Resource.Message_ReSignin, e.Message);
        }

        [Fact]
        public async Task StoppedServerGivesTheNetworkMessage()
        {
            TeamsActionImpl action = await graph.SignInAsync();
            var stopped = new GraphServer.GraphServer(graph.Root, GraphServerFixture.FreePort(), GraphServerFixture.UserName);
            stopped.Start();
            // Starting and then stopping the server leaves an address where nothing listens.
            stopped.Stop();
            string graphUrl = Environment.GetEnvironmentVariable("TEAMS_GRAPH_URL");
            Environment.SetEnvironmentVariable("TEAMS_GRAPH_URL", stopped.GraphUrl);
            try {
                // The client is built again after the variable changes, so that the new client is
                // the one that targets the stopped server.
                action.graphServiceClient = action.CreateClient(action.TokenType, action.AccessToken);

                var e = await Assert.ThrowsAsync<Exception>(() => action.GetUserEmailAddressAsync());
                Assert.Contains(Resource.Message_CheckNetwork, e.Message);
                // This call is expected to let the raw HttpRequestException through rather than an
                // Exception with a user message.
                await Assert.ThrowsAsync<HttpRequestException>(() => action.GetFilesFolderAsync(CancellationToken.None, new TeamInfo("Design", "Design"), new ChannelInfo("Art", "Art")));
            } finally {
                // Restores the variable so that later tests in the collection reach the running
                // server again.
                Environment.SetEnvironmentVariable("TEAMS_GRAPH_URL", graphUrl);
            }
        }
    }
}
