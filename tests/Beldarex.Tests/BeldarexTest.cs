using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Controls;
using OfferService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beldarex.Tests
{
    /// <summary>
    /// Each test starts from empty isolated storage, a user of its own, the app's frame and a
    /// finished connect to the offer service stand-in, which runs in-process.
    /// </summary>
    public abstract class BeldarexTest : IAsyncLifetime
    {
        /// <summary>
        /// Port 0 picks a free loopback port. The library singleton, console output and isolated
        /// storage are shared as well, which is why test parallelization is switched off for the
        /// assembly.
        /// </summary>
        private static readonly OfferServer Server = new OfferServer(0);
        private static readonly PhoneApplicationFrame AppFrame = new PhoneApplicationFrame();

        protected static BeldarexConnect Connect { get { return BeldarexConnect.Instance; } }
        protected static OfferServer Service { get { return Server; } }
        protected static PhoneApplicationFrame Frame { get { return AppFrame; } }
        protected readonly StringWriter Output = new StringWriter();

        static BeldarexTest()
        {
            // Static field initializers have already run, so Server.BaseURL is set. This
            // constructor runs before the first test instance exists.
            Environment.SetEnvironmentVariable("BELDAREX_SERVICE_URL", Server.BaseURL);
            new Application().RootVisual = AppFrame;
        }

        public async Task InitializeAsync()
        {
            // Removing the store drops anything an earlier test saved.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            // Console writes from the stubbed message box, browser task and frame go into this
            // test's Output.
            Console.SetOut(Output);
            // A new 32-hex-digit ID for each test.
            Connect.SetUserID(Guid.NewGuid().ToString("N"));
            Assert.True((await Connected("StandIn-App", "secret")).Succeeded);
        }

        protected static async Task<BeldarexEventArgs<Models.BeldarexURLModel>> Connected(string appID, string secretKey)
        {
            Recorder<Models.BeldarexURLModel> connected = new Recorder<Models.BeldarexURLModel>();
            Connect.BeldarexConnectCompleted += connected.Record;
            try
            {
                Connect.RequestBeldarexConnect(appID, secretKey);
                // Next throws OperationCanceledException after 40 seconds without an event.
                return await connected.Next();
            }
            finally
            {
                // Unsubscribing even on a timeout keeps a stale recorder from collecting later
                // connect events.
                Connect.BeldarexConnectCompleted -= connected.Record;
            }
        }

        public Task DisposeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// What was written to standard output, once the phone's UI thread has shown every
        /// message queued before this call.
        /// </summary>
        protected async Task<string> ShownOutput()
        {
            TaskCompletionSource<MessageBoxResult> shown = new TaskCompletionSource<MessageBoxResult>();
            // The marker message queues behind every message shown before it. Its callback
            // completes the task, and WaitAsync throws TimeoutException after 30 seconds.
            Connect.ShowMessage("end", "end", MessageBoxButton.OK, r => shown.SetResult(r));
            await shown.Task.WaitAsync(TimeSpan.FromSeconds(30));
            return Output.ToString();
        }

        protected static async Task WaitUntil(Func<bool> condition)
        {
            // Checks every 50 ms, at most 600 times, or about 30 seconds. The final assert checks
            // once more, so a condition that turns true on the last pass still passes.
            for (int i = 0; i < 600 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }
    }

    /// <summary>
    /// Keeps each event that a BeldarexConnect event delivers, in order.
    /// </summary>
    public class Recorder<T> where T : new()
    {
        private readonly Channel<BeldarexEventArgs<T>> events = Channel.CreateUnbounded<BeldarexEventArgs<T>>();

        public void Record(object sender, BeldarexEventArgs<T> e)
        {
            // TryWrite on an unbounded channel that is never completed always succeeds, so no
            // event is dropped.
            events.Writer.TryWrite(e);
        }

        public async Task<BeldarexEventArgs<T>> Next()
        {
            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(40)))
            {
                return await events.Reader.ReadAsync(timeout.Token);
            }
        }

        public bool HasMore
        {
            get { return events.Reader.Count > 0; }
        }
    }
}
