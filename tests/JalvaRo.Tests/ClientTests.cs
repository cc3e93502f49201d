/*
 * Runs a Client end to end against a StubServer listening on a freshly chosen local port. Each
 * test checks the lines the stub prints for the requests it receives and the text the client
 * writes to Trace. The constructor routes the stub's output through a synchronized writer and
 * installs a trace listener. Every client is created through Start so that Dispose can shut it
 * down, delete its queue file, remove the global listener and stop the stub. WaitFor polls,
 * because sending and engagement delivery finish on other threads after the calls return.
 */
using JalvaRo.Configuration;
using JalvaRo.Model;
using JalvaRo.Network;
using Newtonsoft.Json;
using Stubs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace JalvaRo.Tests
{
    /// <summary>
    /// Each test gets its own stand-in service on a free port; its clients' queue files are removed.
    /// </summary>
    public class ClientTests : IDisposable
    {
        private readonly StringWriter _printed = new StringWriter();
        private readonly TextWriter _stubOutput;
        private readonly StringWriter _logged = new StringWriter();
        private readonly TextWriterTraceListener _listener;
        private readonly int _port = FreePort();
        private readonly StubServer _stub;
        /// <summary>
        /// Every client built by Start, kept so Dispose can close each one and delete its queue
        /// file.
        /// </summary>
        private readonly List<Client> _clients = new List<Client>();

        public ClientTests()
        {
            // The stub writes from its own threads, and Printed locks on this same wrapper object
            // before reading the buffer, so reads do not overlap writes.
            _stubOutput = TextWriter.Synchronized(_printed);
            _stub = new StubServer(_port, Path.Combine(AppContext.BaseDirectory, "config.json"),
                                   Path.Combine(AppContext.BaseDirectory, "engagements.json"), _stubOutput);
            // Trace.Listeners is process-wide, so Dispose must remove this listener, or later
            // tests would keep writing into this buffer.
            _listener = new TextWriterTraceListener(TextWriter.Synchronized(_logged));
            Trace.Listeners.Add(_listener);
        }

        private string Printed
        {
            get { lock (_stubOutput) { return _printed.ToString(); } }
        }

        /// <summary>
        /// A null port means the stub's port; the offline test passes an unused port instead, so
        /// every send from that client fails.
        /// </summary>
        private Client Start(string writeKey, int? port = null, bool enabled = true)
        {
            Client client = new Client(writeKey, new Config { Host = "http://127.0.0.1", Port = port ?? _port, Enabled = enabled });
            _clients.Add(client);
            return client;
        }

        /// <summary>
        /// The queue file is named by the write key, which is why each test uses its own key and
        /// two clients with one key share a queue.
        /// </summary>
        private static string QueueFile(string writeKey)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalvaRo", writeKey + ".json");
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port, which is read back and
        /// released.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Checks the condition every 100 ms and fails the test with "timed out" once 15 seconds
        /// have passed.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void StartSendsTheSessionAndFetchesTheConfiguration()
        {
            Client client = Start("test-start");
            WaitFor(() => Printed.Contains($"sessionInitialized visitor={client.VeltefenID} session={client.SessionId}"));
            // RemoteConfig is reachable only through IClientInternal; the assertion shows that the
            // fetched configuration has been applied.
            Assert.Equal(1000, ((IClientInternal)client).RemoteConfig.Configuration.Batch.Sleep);
        }

        [Fact]
        public void IdentifySendsTheUserAndLaterActionsCarryItsId()
        {
            Client client = Start("test-identify");
            client.Identify(new User("user-7") { Email = "u7@example.com" });
            client.Track("opened");
            // After Identify the visitor id becomes the user id, so both the identify request and
            // the later custom event carry visitor=user-7.
            WaitFor(() => Printed.Contains($"identify visitor=user-7 session={client.SessionId} user=user-7")
                          && Printed.Contains($"custom visitor=user-7 session={client.SessionId} event=opened"));
        }

        [Fact]
        public void TrackSendsTheEventWithItsProperties()
        {
            Client client = Start("test-track");
            client.Track("report_exported", new Dictionary<string, object> { { "format", "pdf" } });
            // The doubled braces are interpolated-string escapes, so the expected text is
            // properties={"format":"pdf"} in compact JSON.
            WaitFor(() => Printed.Contains($"session={client.SessionId} event=report_exported properties={{\"format\":\"pdf\"}}"));
        }

        [Fact]
        public void UnsentActionsStayQueuedWithBackoffAndTheNextClientSendsThem()
        {
            Client offline = Start("test-offline", FreePort());
            offline.Track("offline");
            WaitFor(() => _logged.ToString().Contains("Sending events failed"));
            // Disposing leaves the unsent event in the queue file, which the next line reads.
            offline.Dispose();
            Assert.Contains("offline", File.ReadAllText(QueueFile("test-offline")));

            // A new client with the same write key on the stub's port reads that queue file and
            // sends the event with its original visitor and session ids.
            Start("test-offline");
            WaitFor(() => Printed.Contains($"custom visitor={offline.VeltefenID} session={offline.SessionId} event=offline"));

            ConnectionConfig connection = new ConnectionConfig();
            // The three results fit 1000 × 2^(attempt − 1) capped at 1800000: attempt 1 gives
            // 1000, attempt 3 gives 4000, and attempt 40 hits the cap.
            Assert.Equal(1000, EventQueue.RetryWait(connection, 1));
            Assert.Equal(4000, EventQueue.RetryWait(connection, 3));
            Assert.Equal(1800000, EventQueue.RetryWait(connection, 40));
        }

        [Fact]
        public void EngagementsReachTheHandlerOneAtATime()
        {
            Client client = Start("test-engagements");
            List<string> received = new List<string>();
            client.EngagementsReceived += (sender, json) => received.Add(json);
            // The spaces, ampersand and hash check that the global context reaches the stub
            // unaltered.
            client.GlobalContext["plan"] = "trial & pro #1";
            client.Track("upgrade_clicked");
            WaitFor(() => received.Count == 1);
            Assert.Contains("eng-upgrade", received[0]);
            Assert.Contains($"engagements visitor={client.VeltefenID} context={{\"plan\":\"trial & pro #1\"}}", Printed);

            client.Track("report_exported");
            WaitFor(() => Printed.Contains("event=report_exported"));
            // The event was sent, yet after a further 1.5 s still only one engagement has reached
            // the handler, because the first one has not been reported shown and closed.
            Thread.Sleep(1500);
            Assert.Single(received);

            // Reporting the first engagement as shown and then closed is what lets the next one
            // through on the following event.
            client.EngagementMonitor.EngagementShown();
            client.EngagementMonitor.EngagementClosed();
            client.Track("opened");
            WaitFor(() => received.Count == 2);
            Assert.Contains("eng-report", received[1]);
        }

        [Fact]
        public void ErrorsAreLoggedAndPostedAndADisabledClientQueuesNothing()
        {
            Client client = Start("test-errors");
            // Waits for the fetched configuration, because the remote-disable step below replaces
            // it.
            WaitFor(() => ((IClientInternal)client).RemoteConfig.Configuration != null);
            client.EngagementsReceived += (sender, json) => { };
            // The empty user id sets up the engagement request that fails with HTTP 400; that
            // failure must show up both in the stub's log output and in Trace.
            client.Identify(new User(""));
            client.Track("upgrade_clicked");
            WaitFor(() => Printed.Contains("log NETWORK_ERROR: Network HTTP Status Code 400 - fetching engagement"));
            Assert.Contains("JalvaRo Error: NETWORK_ERROR: Network HTTP Status Code 400", _logged.ToString());

            ((ConfigurationManager)((IClientInternal)client).RemoteConfig).Configuration =
                JsonConvert.DeserializeObject<RemoteConfiguration>(@"{ ""client"": { ""enabled"": false } }");
            // The configuration now disables the client, so this event must not reach the queue
            // file, which already exists from the earlier events.
            client.Track("remotely_disabled");
            Assert.DoesNotContain("remotely_disabled", File.ReadAllText(QueueFile("test-errors")));

            // A client disabled in its local Config never creates its queue file.
            Start("test-disabled", enabled: false).Track("locally_disabled");
            Assert.False(File.Exists(QueueFile("test-disabled")));
        }

        public void Dispose()
        {
            // Each client is disposed before its file is deleted, because disposing is what writes
            // unsent events to the file.
            foreach (Client client in _clients)
            {
                client.Dispose();
                File.Delete(QueueFile(client.WriteKey));
            }
            Trace.Listeners.Remove(_listener);
            _stub.Dispose();
        }
    }
}
