// Stands in for the assistant's out-of-process Chromium host (CefSharp, not to be had here). It reads the add-on's
// HostMessages from standard input, one JSON line each, and writes its own the same way. Each view is a window of
// Debian's chromium (--app=, own profile), driven through chromium's DevTools protocol: "open" navigates it, "post"
// hands the page a message (window.postMessage), "eval" and "shot" evaluate script and capture the page, "focus" brings
// it to the front, "closeView"/"quit" close it. The page talks back by calling window.elneTiaHost(json), which comes
// out as a "page" message; the views' windows stay chromium's own (no handle to embed: "hwnd" carries none), and a
// view whose chromium has gone is reported "processFailed". With no chromium installed, "open" answers "startFailed".
using System;
using System.Collections.Generic;
using Draroro.Sage200.Assistant;

namespace ElneTiaHost
{
    internal static class Program
    {
        private static readonly object output = new object();

        private static int Main()
        {
            var views = new Dictionary<int, View>();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                HostMessage message = HostProtocol.Deserialize(line);
                if (message == null)
                    continue;
                if (message.Type == HostProtocol.Quit)
                    break;
                views.TryGetValue(message.ViewId, out View view);
                try
                {
                    switch (message.Type)
                    {
                        case HostProtocol.Open:
                            if (view == null)
                                views[message.ViewId] = view = new View(message.ViewId);
                            view.Open(message.Url);
                            break;
                        case HostProtocol.Post: view?.Post(message.Json); break;
                        case HostProtocol.Focus: view?.Focus(); break;
                        case HostProtocol.Eval: view?.Eval(message.Id, message.Code); break;
                        case HostProtocol.Shot: view?.Shot(message.Id, message.Path); break;
                        case HostProtocol.CloseView:
                            view?.Close();
                            views.Remove(message.ViewId);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("View " + message.ViewId + ", " + message.Type + ": " + ex.Message);
                    if (message.Type == HostProtocol.Open)
                        Write(HostMessage.Create(HostProtocol.StartFailed, message.ViewId));
                }
            }
            foreach (View view in views.Values)
                view.Close();
            return 0;
        }

        /// <summary>Writes a message to the add-on.</summary>
        internal static void Write(HostMessage message)
        {
            lock (output)
            {
                Console.Out.WriteLine(HostProtocol.Serialize(message));
                Console.Out.Flush();
            }
        }
    }
}
