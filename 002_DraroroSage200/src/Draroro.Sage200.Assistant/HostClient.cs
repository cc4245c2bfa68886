using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Sage.Common.Logging;
using Draroro.Sage200.Assistant;

/// <summary>
/// Client of the out-of-process Chromium host: starts it, numbers the views, writes each
/// HostMessage to its standard input as one JSON line and hands the lines it writes back
/// to their views on the UI thread.
/// </summary>
internal static class HostClient
{
    private static readonly ILogger logger = LoggingManager.GetLoggerForCurrentType();
    private static readonly Dictionary<int, CefView> views = new Dictionary<int, CefView>();
    private static Process host;
    private static SynchronizationContext ui;
    private static int lastViewId;

    /// <summary>The host is running.</summary>
    internal static bool IsRunning
    {
        get { return host != null && !host.HasExited; }
    }

    /// <summary>Registers the view with the host, starting the host first if need be; -1 when it cannot start.</summary>
    internal static int Register(CefView view)
    {
        if (!IsRunning && !Start())
        {
            return -1;
        }
        // Ids start at 1 and only grow, so an id is never reused after CloseView and -1 can never
        // be a real id.
        views[++lastViewId] = view;
        return lastViewId;
    }

    /// <summary>Closes the view in the host.</summary>
    internal static void CloseView(int viewId)
    {
        // The close message goes out before the view is forgotten. Send does nothing when the host
        // has stopped.
        Send(HostMessage.Create(HostProtocol.CloseView, viewId));
        views.Remove(viewId);
    }

    /// <summary>Sends the message to the host.</summary>
    internal static void Send(HostMessage message)
    {
        if (!IsRunning)
        {
            return;
        }
        try
        {
            host.StandardInput.WriteLine(HostProtocol.Serialize(message));
            host.StandardInput.Flush();
        }
        catch (IOException ex)
        {
            logger.Error("The assistant host did not take the message '" + message.Type + "'", ex);
        }
    }

    private static bool Start()
    {
        string exe = HostProgram.Locate();
        if (exe == null)
        {
            return false;
        }
        // The context is captured on the thread that first starts the host. Every output line and
        // the exit are posted back to it, so views are only touched on that thread.
        ui = SynchronizationContext.Current ?? new System.Windows.Forms.WindowsFormsSynchronizationContext();
        // Under Mono the host is launched through the mono runner, with the quoted program path as
        // its only argument.
        bool mono = Type.GetType("Mono.Runtime") != null;
        try
        {
            host = new Process
            {
                StartInfo = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : string.Empty) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true },
                EnableRaisingEvents = true,
            };
            // This runs on a pool thread. Lines that do not deserialize are dropped, and the rest
            // are handed to the UI thread.
            host.OutputDataReceived += (sender, e) =>
            {
                HostMessage message = HostProtocol.Deserialize(e.Data);
                if (message != null)
                {
                    ui.Post(delegate { Dispatch(message); }, null);
                }
            };
            // The loop walks a copy because views may react to OnViewLost. After that every id is
            // forgotten, and the next Register starts a new host.
            host.Exited += (sender, e) => ui.Post(delegate { foreach (CefView view in new List<CefView>(views.Values)) view.OnViewLost(); views.Clear(); }, null);
            host.Start();
            // Asynchronous reading may only begin once the process has started.
            host.BeginOutputReadLine();
            // When the application exits, the host is asked to quit.
            System.Windows.Forms.Application.ApplicationExit += delegate { Send(new HostMessage { Type = HostProtocol.Quit }); };
            return true;
        }
        catch (Exception ex)
        {
            logger.Error("The assistant host could not be started from " + exe, ex);
            // Clearing the field keeps IsRunning false, so a later Register tries to start the
            // host again.
            host = null;
            return false;
        }
    }

    private static void Dispatch(HostMessage message)
    {
        CefView view;
        // Messages for closed or unknown views are ignored.
        if (!views.TryGetValue(message.ViewId, out view))
        {
            return;
        }
        switch (message.Type)
        {
            case HostProtocol.Hwnd: view.OnWindowCreated((nint)message.Handle); break;
            case HostProtocol.Page: view.OnPageMessage(message.Json); break;
            case HostProtocol.Navigating: view.OnPageReset(); break;
            case HostProtocol.StartFailed: view.OnStartFailed(); break;
            // The view is removed first, so any later messages for it are dropped.
            case HostProtocol.ProcessFailed: views.Remove(message.ViewId); view.OnViewLost(); break;
            case HostProtocol.EvalResult: view.Complete(message.Id, message.Json); break;
        }
    }
}

/// <summary>Where the Chromium host program is.</summary>
internal static class HostProgram
{
    internal const string HostExe = "ElneTia.Host.exe";

    /// <summary>The host program beside the add-on, or null when it is not installed.</summary>
    internal static string Locate()
    {
        string path = Path.Combine(Path.GetDirectoryName(typeof(HostProgram).Assembly.Location), HostExe);
        return File.Exists(path) ? path : null;
    }
}

/// <summary>Links the page hands out of the view: web addresses only, opened by the user's browser.</summary>
internal static class PageLinks
{
    /// <summary>Opens the link; false when it is not a web address.</summary>
    internal static bool Open(string url)
    {
        Uri uri;
        // Only absolute http and https addresses are opened; any other scheme is refused.
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return false;
        }
        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        return true;
    }

    /// <summary>Downloads from the link, through the browser.</summary>
    internal static bool Download(string url)
    {
        return Open(url);
    }
}
