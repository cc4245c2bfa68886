// Stands in for one CefSharp browser view of the assistant's Chromium host: a chromium --app window with its own
// profile, driven over its DevTools protocol web socket.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Draroro.Sage200.Assistant;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElneTiaHost
{
    internal sealed class View
    {
        /// <summary>The function the page calls to talk to the add-on.</summary>
        private const string Binding = "elneTiaHost";

        private readonly int id;
        private readonly string profile;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private Process chromium;
        private ClientWebSocket socket;
        private int lastCommand;

        public View(int id)
        {
            this.id = id;
            profile = Path.Combine(Path.GetTempPath(), "elnetia-host-" + Process.GetCurrentProcess().Id + "-" + id);
        }

        /// <summary>Shows the page: starts chromium for the view the first time, then (again, once the page can
        /// talk to the add-on) navigates it.</summary>
        public void Open(string url)
        {
            if (chromium == null || chromium.HasExited)
                Start(url);
            Command("Page.navigate", new JObject { ["url"] = url }).Wait();
        }

        public void Post(string json) => Command("Runtime.evaluate", new JObject { ["expression"] = "window.postMessage(" + json + ", '*')" });

        public void Focus() => Command("Page.bringToFront", null);

        public void Eval(int request, string code) =>
            Command("Runtime.evaluate", new JObject { ["expression"] = code, ["returnByValue"] = true, ["awaitPromise"] = true }).ContinueWith(t =>
                Reply(request, t.IsFaulted ? "error: " + t.Exception.InnerException.Message
                    : t.Result["exceptionDetails"] != null ? "error: " + t.Result["exceptionDetails"]["text"]
                    : (t.Result["result"]["value"] ?? JValue.CreateNull()).ToString(Formatting.None)));

        public void Shot(int request, string path) =>
            Command("Page.captureScreenshot", new JObject { ["format"] = "png" }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Reply(request, "error: " + t.Exception.InnerException.Message);
                    return;
                }
                File.WriteAllBytes(path, Convert.FromBase64String((string)t.Result["data"]));
                Reply(request, null);
            });

        public void Close()
        {
            if (chromium != null && !chromium.HasExited)
            {
                chromium.EnableRaisingEvents = false;
                chromium.Kill();
                chromium.WaitForExit(5000);
            }
            chromium = null;
            try { Directory.Delete(profile, true); } catch (IOException) { }
        }

        private void Reply(int request, string json) => Program.Write(new HostMessage { Type = HostProtocol.EvalResult, ViewId = id, Id = request, Json = json });

        private void Start(string url)
        {
            string browser = new[] { "chromium", "chromium-browser" }
                .SelectMany(name => (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(dir => Path.Combine(dir, name)))
                .FirstOrDefault(File.Exists);
            if (browser == null)
                throw new FileNotFoundException("chromium is not installed (apt-get install chromium)");

            Directory.CreateDirectory(profile);
            string portFile = Path.Combine(profile, "DevToolsActivePort");
            File.Delete(portFile);
            // chromium will not start as root without --no-sandbox
            chromium = Process.Start(new ProcessStartInfo(browser, "--app=\"" + url + "\" --user-data-dir=\"" + profile + "\" --remote-debugging-port=0 --no-first-run --no-default-browser-check" +
                (Environment.UserName == "root" ? " --no-sandbox" : "")) { UseShellExecute = false });
            chromium.EnableRaisingEvents = true;
            chromium.Exited += (sender, e) => Program.Write(HostMessage.Create(HostProtocol.ProcessFailed, id));

            for (int wait = 0; !File.Exists(portFile) || File.ReadAllLines(portFile).Length < 2; wait += 100)
            {
                if (wait > 30000 || chromium.HasExited)
                    throw new TimeoutException("chromium did not open its DevTools port");
                Thread.Sleep(100);
            }
            string port = File.ReadAllLines(portFile)[0];
            string pages;
            using (var http = new HttpClient())
                pages = http.GetStringAsync("http://127.0.0.1:" + port + "/json/list").Result;
            JToken page = JArray.Parse(pages).First(p => (string)p["type"] == "page");

            socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri((string)page["webSocketDebuggerUrl"]), CancellationToken.None).Wait();
            Task.Run(Receive);
            Command("Runtime.enable", null).Wait();
            Command("Page.enable", null).Wait();
            Command("Runtime.addBinding", new JObject { ["name"] = Binding }).Wait();
            Program.Write(HostMessage.Create(HostProtocol.Hwnd, id));
        }

        private async Task<JObject> Command(string method, JObject parameters)
        {
            int command = Interlocked.Increment(ref lastCommand);
            var answer = new TaskCompletionSource<JObject>();
            pending[command] = answer;
            byte[] text = Encoding.UTF8.GetBytes(new JObject { ["id"] = command, ["method"] = method, ["params"] = parameters ?? new JObject() }.ToString(Formatting.None));
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(text), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
            return await answer.Task;
        }

        private async Task Receive()
        {
            var buffer = new byte[65536];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult part = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, part.Count);
                    if (!part.EndOfMessage)
                        continue;
                    JObject received = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    if (received["id"] != null && pending.TryRemove((int)received["id"], out TaskCompletionSource<JObject> answer))
                    {
                        if (received["error"] != null)
                            answer.SetException(new InvalidOperationException((string)received["error"]["message"]));
                        else
                            answer.SetResult((JObject)received["result"]);
                    }
                    else if ((string)received["method"] == "Runtime.bindingCalled" && (string)received["params"]["name"] == Binding)
                        Program.Write(new HostMessage { Type = HostProtocol.Page, ViewId = id, Json = (string)received["params"]["payload"] });
                    else if ((string)received["method"] == "Page.frameNavigated" && received["params"]["frame"]["parentId"] == null)
                        Program.Write(new HostMessage { Type = HostProtocol.Navigating, ViewId = id, Url = (string)received["params"]["frame"]["url"] });
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException)
            {
            }
            foreach (TaskCompletionSource<JObject> answer in pending.Values)
                answer.TrySetException(new IOException("chromium has gone"));
        }
    }
}
