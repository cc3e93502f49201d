/*
 * Runs one client against the local port given as the first argument and prints each engagement
 * JSON it receives. It reports each engagement shown and then closed 100 ms later on a pool
 * thread, as a view would. It sets a global context value, identifies a user, then tracks every
 * further argument as an event. The ten-second sleep before disposal gives the background send
 * loop time to post the queued actions.
 */
using JalvaRo;
using JalvaRo.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// dotnet run --project examples/Example -- PORT [EVENT NAME]...
    /// against the stand-in service on 127.0.0.1:PORT.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The library's Logger writes through Trace, so this listener puts its debug and error
            // lines on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            // int.Parse throws when the port argument is missing or not a number; Host keeps only
            // the scheme and host.
            Config config = new Config { Host = "http://127.0.0.1", Port = int.Parse(args[0]) };
            config.DesktopContext.AppInfo = new AppInfo
            {
                Name = "Example",
                Version = "1.0",
                Type = AppType.Console,
                Framework = ".NET " + Environment.Version,
                Configuration = "Debug"
            };
            using (Client client = new Client("example-key", config))
            {
                client.EngagementsReceived += (sender, engagements) =>
                {
                    Console.WriteLine($"Engagements: {engagements}");
                    // Stands for a view that draws the engagement, then is dismissed.
                    Task.Delay(100).ContinueWith(t =>
                    {
                        client.EngagementMonitor.EngagementShown();
                        client.EngagementMonitor.EngagementClosed();
                    });
                };
                client.GlobalContext["plan"] = "trial";
                client.Identify(new User("example-user") { Email = "user@example.com", FirstName = "Ada" });
                foreach (string eventName in args.Skip(1))
                {
                    client.Track(eventName);
                }
                Thread.Sleep(TimeSpan.FromSeconds(10));
            }
        }
    }
}
