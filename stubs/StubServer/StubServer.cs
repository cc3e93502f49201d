// A stand-in for the service that JalvaRo talks to, which can't be had here. It answers on
// 127.0.0.1 from its two files (the remote configuration, and the engagement of each custom event
// name) and from the actions it is sent; it prints what it receives.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _config;
        private readonly JObject _engagements;
        private readonly TextWriter _output;
        private readonly Dictionary<string, HashSet<string>> _sentEvents = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, HashSet<string>> _givenEvents = new Dictionary<string, HashSet<string>>();

        public StubServer(int port, string configPath, string engagementsPath, TextWriter output)
        {
            _config = File.ReadAllText(configPath);
            _engagements = JObject.Parse(File.ReadAllText(engagementsPath));
            _output = output;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// PORT CONFIG.json ENGAGEMENTS.json
        /// </summary>
        public static void Main(string[] args)
        {
            using (new StubServer(int.Parse(args[0]), args[1], args[2], Console.Out))
            {
                Console.WriteLine($"Stand-in service on http://127.0.0.1:{args[0]}/ (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// One request at a time, so the remembered events need no lock.
        /// </summary>
        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    _output.WriteLine($"failed: {e.Message}");
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            int status = 404;
            string answer = null;
            if (route == "GET /rte/v1/desktop/config")
            {
                status = string.IsNullOrEmpty(request.QueryString["apiKey"]) ? 401 : 200;
                answer = status == 200 ? _config : null;
            }
            else if (route == "POST /rte/v1/desktop/events")
            {
                status = ReceiveActions(body);
            }
            else if (route == "GET /rte/v1/desktop/engagements/fetch")
            {
                answer = GiveEngagements(request, out status);
            }
            else if (route == "POST /rte/v1/desktop/log")
            {
                JObject error = JObject.Parse(body);
                _output.WriteLine($"log {error["type"]}: {error["message"]}");
                status = 200;
            }
            context.Response.StatusCode = status;
            if (answer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        private int ReceiveActions(string body)
        {
            JArray actions;
            try
            {
                actions = JArray.Parse(body);
            }
            catch (JsonReaderException)
            {
                return 400;
            }
            foreach (JToken action in actions)
            {
                string visitor = (string)action["visitorId"];
                JToken payload = action["payload"];
                string eventName = (string)payload?["customEventName"];
                string line = $"{action["type"]} visitor={visitor} session={action["sessionId"]}";
                if (eventName != null)
                {
                    EventsOf(_sentEvents, visitor).Add(eventName);
                    line += $" event={eventName} properties={payload["customEventProperties"]?.ToString(Formatting.None)}";
                }
                else if (payload?["user"] != null)
                {
                    line += $" user={payload["user"]["ide"]}";
                }
                _output.WriteLine(line);
            }
            return 200;
        }

        /// <summary>
        /// The engagements of the events that the visitor has sent and has not been given yet; a
        /// fetch without a visitor can't be answered.
        /// </summary>
        private string GiveEngagements(HttpListenerRequest request, out int status)
        {
            string visitor = request.QueryString["ai"];
            if (string.IsNullOrEmpty(visitor))
            {
                status = 400;
                return null;
            }
            _output.WriteLine($"engagements visitor={visitor} context={request.QueryString["gcx"]}");
            HashSet<string> given = EventsOf(_givenEvents, visitor);
            JArray due = new JArray();
            foreach (string eventName in EventsOf(_sentEvents, visitor))
            {
                if (_engagements[eventName] != null && given.Add(eventName))
                {
                    due.Add(_engagements[eventName]);
                }
            }
            status = due.Count > 0 ? 200 : 204;
            return due.Count > 0 ? due.ToString(Formatting.None) : null;
        }

        private static HashSet<string> EventsOf(Dictionary<string, HashSet<string>> events, string visitor)
        {
            if (!events.TryGetValue(visitor, out HashSet<string> names))
            {
                events[visitor] = names = new HashSet<string>();
            }
            return names;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
