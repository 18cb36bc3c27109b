// Stand-in for the Connect server's public interface, which these machines can't reach.
// It serves the one call that EinsatzUpload makes, POST interfaces/public/operation?UpdateStrategy=…,
// and keeps the operations it is sent in memory.
// Start: dotnet run --project stubs/ConnectApi -- http://127.0.0.1:5080/ <api key>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConnectApi
{
    /// <summary>
    /// Accepts POSTed operations on an HttpListener, checks the bearer key and that Keyword is a
    /// string, and keeps each one in the public Operations list. UpdateStrategy picks a field
    /// through MatchFields; the first kept operation with an equal field is replaced, and
    /// otherwise, or for an unknown strategy, the operation is appended.
    /// </summary>
    public class ConnectServer : IDisposable
    {
        static readonly Dictionary<string, string> MatchFields = new Dictionary<string, string>
        {
            ["ByNumber"] = "Number",
            ["ByAddress"] = "Address",
            ["ByPosition"] = "Position"
        };

        readonly HttpListener listener = new HttpListener();
        readonly string apiKey;

        public List<JObject> Operations { get; } = new List<JObject>();

        public ConnectServer(string prefix, string apiKey)
        {
            this.apiKey = apiKey;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        static void Main(string[] args)
        {
            new ConnectServer(args[0], args[1]);
            Console.WriteLine($"Connect stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                context.Response.StatusCode = Handle(context.Request);
                context.Response.Close();
            }
        }

        int Handle(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/interfaces/public/operation")
                return 404;
            if (request.Headers["Authorization"] != "bearer " + apiKey)
                return 401;

            JObject operation;
            try
            {
                using (var reader = new StreamReader(request.InputStream))
                {
                    operation = JObject.Parse(reader.ReadToEnd());
                }
            }
            catch (JsonReaderException)
            {
                return 400;
            }
            if (operation["Keyword"]?.Type != JTokenType.String)
                return 400;

            lock (Operations)
            {
                var index = -1;
                if (MatchFields.TryGetValue(request.QueryString["UpdateStrategy"] ?? "", out var field))
                    index = Operations.FindIndex(kept => JToken.DeepEquals(kept[field], operation[field]));
                if (index < 0)
                {
                    index = Operations.Count;
                    Operations.Add(operation);
                    Console.Write("added");
                }
                else
                {
                    Operations[index] = operation;
                    Console.Write("replaced");
                }
                Console.WriteLine($" {index}: Status {operation["Status"]}, {operation["Keyword"]}, {operation["Address"]}");
            }
            return 200;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
