/*
 * Runs DoAction on actions built by the fixture and checks on the server's disk which files arrive
 * and under what names. The cases are: subfolders from RelativeDir, numbered free names for
 * repeated names, a rejected access token being refreshed, a large file, cancel during progress, a
 * missing destination, an empty queue, an unknown refresh token clearing the settings, and a
 * deleted destination folder. Failures are expected as ActionException, mostly with a resource
 * message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using TeamsAction.Properties;
using Xunit;

namespace TeamsAction.Tests
{
    [Collection("graph")]
    public class UploadTests
    {
        private readonly GraphServerFixture graph;

        public UploadTests(GraphServerFixture graph)
        {
            this.graph = graph;
        }

        private static string Source(string name, byte[] content)
        {
            // Each source gets its own GUID folder, so two sources can share a file name and the
            // name that arrives is exactly the one given.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>Runs DoAction on a worker thread, as the host does, collecting its progress.</summary>
        private static ConcurrentQueue<int> Run(IAction action)
        {
            var progress = new ConcurrentQueue<int>();
            // The queue is concurrent because progress is raised on the worker thread, and it
            // keeps the percentages in the order they were raised.
            action.ProgressChanged += (sender, e) => progress.Enqueue(e.ProgressPercentage);
            // GetAwaiter().GetResult() rethrows DoAction's exception unwrapped rather than as an
            // AggregateException, so Assert.Throws<ActionException> can see it.
            Task.Run(() => action.DoAction()).GetAwaiter().GetResult();
            return progress;
        }

        [Fact]
        public async Task QueuedFilesArriveInTheChannelFolderAndItsSubfolderUnderFreeNames()
        {
            TeamsActionImpl action = await graph.CreateActionAsync("Sales", "Upload");
            string first = Source("scan.pdf", new byte[] { 1, 2, 3 });
            string second = Source("page.pdf", new byte[] { 4, 5 });
            action.AddFile(new ScannedFile(first));
            // The relative directory "sub" is expected to send this file to a "sub" folder inside
            // the channel folder.
            action.AddFile(new ScannedFile(second, "sub"));

            // The scanner may still hold a file open for reading.
            using (new FileStream(first, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                // With two files the expected progress is 50 after the first and 100 after the
                // second, one step per file.
                Assert.Equal(new[] { 50, 100 }, Run(action));
            }

            string folder = Path.Combine(graph.Root, "Sales", "Upload");
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(folder, "scan.pdf")));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(Path.Combine(folder, "sub", "page.pdf")));

            // Sending the same names again is expected to give "scan (1).pdf" and "page (1).pdf"
            // rather than overwriting the earlier files.
            action.AddFile(new ScannedFile(first));
            action.AddFile(new ScannedFile(second, "sub"));
            Run(action);

            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(folder, "scan (1).pdf")));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "page (1).pdf")));
        }

        [Fact]
        public async Task SavedAccessTokenTheServerNoLongerKnowsIsRefreshedBeforeEachFile()
        {
            TeamsActionImpl signedIn = await graph.CreateActionAsync("Finance", "Invoices");
            // This is set before Reload, so the saved settings carry an access token the server
            // rejects.
            signedIn.AccessToken = "expired";
            TeamsActionImpl action = GraphServerFixture.Reload(signedIn);
            string first = Source("inv17.pdf", new byte[] { 1, 7 });
            string second = Source("rec4.pdf", new byte[] { 4 });
            action.AddFile(new ScannedFile(first));
            action.AddFile(new ScannedFile(second));

            Run(action);

            string folder = Path.Combine(graph.Root, "Finance", "Invoices");
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(folder, "inv17.pdf")));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(Path.Combine(folder, "rec4.pdf")));
        }

        [Fact]
        public async Task LargeFileGoesUpWholeThroughAnUploadSession()
        {
            TeamsActionImpl action = await graph.CreateActionAsync("Sales", "Large");
            var content = new byte[4000000];
            new Random(7).NextBytes(content);
            action.AddFile(new ScannedFile(Source("large.pdf", content)));

            // The test uses Contains rather than Equal because it does not fix how many progress
            // events the large upload raises.
            Assert.Contains(100, Run(action));

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(graph.Root, "Sales", "Large", "large.pdf")));

            // A folder holds the name, so the service refuses the session's file.
            Directory.CreateDirectory(Path.Combine(graph.Root, "Sales", "Large", "taken.pdf"));
            action.AddFile(new ScannedFile(Source("taken.pdf", content)));
            // Run gets the failed upload's ActionException back from the worker thread unwrapped.
            Assert.Throws<ActionException>(() => Run(action));
        }

        [Fact]
        public async Task CancelFromProgressEndsTheBatchInActionException()
        {
            TeamsActionImpl action = await graph.CreateActionAsync("Sales", "Cancel");
            action.AddFile(new ScannedFile(Source("one.pdf", new byte[] { 1 })));
            action.AddFile(new ScannedFile(Source("two.pdf", new byte[] { 2 })));
            // Cancel is called from the first progress event, after one.pdf is done, so two.pdf is
            // expected never to arrive.
            action.ProgressChanged += (sender, e) => action.Cancel();

            Assert.Throws<ActionException>(() => Run(action));

            Assert.Equal(new[] { "one.pdf" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(graph.Root, "Sales", "Cancel")), Path.GetFileName));
        }

        [Fact]
        public void WithoutDestinationDoActionRefusesAndAnEmptyQueueReturnsWithoutSignIn()
        {
            // A new action has no destination ids, so DoAction is expected to refuse with the
            // no-setting message.
            var action = GraphServerFixture.Reload(new TeamsActionImpl());
            action.AddFile(new ScannedFile(Source("scan.pdf", new byte[] { 1 })));
            var e = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.Contains(Resource.Message_NoSelectSettingExist, e.Message);

            // Not signed in: a queued file would open the sign-in window, which needs WPF.
            var destination = GraphServerFixture.Reload(new TeamsActionImpl { GroupId = "g", ChannelId = "c", DriveId = "d", ItemId = "i" });
            Assert.False(destination.IsLoggedIn);
            // There is no assert: the test passes if DoAction returns on the empty queue without
            // throwing.
            destination.DoAction();
        }

        [Fact]
        public async Task RefreshTokenTheServerDoesNotKnowFailsSignInAndResetsSettings()
        {
            TeamsActionImpl action = await graph.CreateActionAsync("Sales", "Refresh");
            // This is set on the loaded action, so the refresh uses a token the server never
            // issued.
            action.RefreshToken = "unknown";
            action.AddFile(new ScannedFile(Source("scan.pdf", new byte[] { 1 })));

            var e = Assert.Throws<ActionException>(() => Run(action));

            Assert.Contains("Login Failed", e.Message);
            Assert.False(action.IsLoggedIn);
            // Concatenation treats null as empty, so the sum is empty only if every one of the
            // five values is null or empty.
            Assert.Equal(string.Empty, action.GroupId + action.ChannelId + action.DriveId + action.ItemId + action.AccessToken);
        }

        [Fact]
        public async Task DeletedDestinationFolderGivesTheNetworkMessage()
        {
            TeamsActionImpl action = await graph.CreateActionAsync("Sales", "Deleted");
            // The delete is not recursive, which works because CreateActionAsync left the folder
            // empty; the saved item id then points at nothing.
            Directory.Delete(Path.Combine(graph.Root, "Sales", "Deleted"));
            action.AddFile(new ScannedFile(Source("scan.pdf", new byte[] { 1 })));

            var e = Assert.Throws<ActionException>(() => Run(action));

            Assert.Contains(Resource.Message_CheckNetwork, e.Message);
        }
    }
}
