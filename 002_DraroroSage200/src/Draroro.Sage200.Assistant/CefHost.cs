/*
 * Embeds a browser view, run through HostClient, into a Windows Forms control and passes JSON
 * between that page and an assistant site. Attach registers the view with HostClient to get a view
 * id and hooks the parent control's resize and handle events. Navigate sends the address to the
 * host. The host then reports back through OnWindowCreated, OnPageMessage, OnViewLost and the
 * other On methods; OnWindowCreated reparents the native window with user32 calls. JSON given to
 * Deliver waits in pendingJson until the page reports it is ready. RunStep and CaptureScreenshot
 * keep each request by id until Complete answers it, or until FailPending resolves it when the
 * view closes or is lost.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json;
using Sage.Common.Logging;
using Draroro.Sage200.Assistant;
using Windows = System.Windows.Forms;

internal sealed class CefView
{
    /// <summary>
    /// Only the "kind" and "url" members of a page's JSON are mapped here; OnPageMessage passes the
    /// raw JSON to the site for every other field.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    private sealed class PageMessage
    {
        [System.Runtime.Serialization.DataMember(Name = "kind")]
        public string Kind { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "url")]
        public string Url { get; set; }

        private const int MaxLength = 65536;

        /// <summary>
        /// Returns null for empty input, input over 65536 characters, JSON that throws
        /// SerializationException, or a missing or empty kind, so callers need only one null check.
        /// </summary>
        public static CefView.PageMessage Parse(string json)
        {
            if (string.IsNullOrEmpty(json) || json.Length > MaxLength)
            {
                return null;
            }
            try
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    CefView.PageMessage message = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CefView.PageMessage)).ReadObject(stream) as CefView.PageMessage;
                    return message == null || string.IsNullOrEmpty(message.Kind) ? null : message;
                }
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Given to the site in Receive. Database reads the owner's field on every call, so it follows
    /// later Navigate calls. Reply drops the reply with a warning while the owner is not alive
    /// instead of sending it with an invalid view id.
    /// </summary>
    private sealed class Page : Draroro.Sage200.Assistant.IAssistantPage
    {
        private readonly CefView owner;

        public Page(CefView owner)
        {
            this.owner = owner;
        }

        public string Database
        {
            get { return owner.database; }
        }

        public void Reply(string json)
        {
            if (!owner.IsAlive)
            {
                logger.Warn(ma.egt(19907) + owner.name + ma.egt(19884));
                return;
            }
            HostClient.Send(new Draroro.Sage200.Assistant.HostMessage
            {
                Type = ma.egt(19818),
                ViewId = owner.viewId,
                Json = json,
            });
        }
    }

    private readonly string name;
    private readonly System.Action onGone;
    private readonly CefView.Page page;
    /// <summary>
    /// Outstanding RunStep and CaptureScreenshot requests keyed by request id. Complete removes one
    /// entry; FailPending resolves and clears them all.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, System.Threading.Tasks.TaskCompletionSource<string>> pending = new System.Collections.Generic.Dictionary<int, System.Threading.Tasks.TaskCompletionSource<string>>();
    /// <summary>
    /// Incremented for each request and never reset, so ids stay unique for the life of this
    /// instance, even across Close.
    /// </summary>
    private int lastRequestId;
    /// <summary>
    /// -1 means not registered with HostClient, which makes IsAlive false.
    /// </summary>
    private int viewId = -1;
    private nint windowHandle = System.IntPtr.Zero;
    private Windows.Control parent;
    private System.EventHandler resizeHandler;
    private bool attached;
    private bool navigating;
    private bool closed;
    private string url;
    private string origin;
    private string database;
    private Draroro.Sage200.Assistant.IAssistantSite site;
    private bool ready;
    /// <summary>
    /// Holds only the latest Deliver payload; a later Deliver replaces an unsent one.
    /// </summary>
    private string pendingJson;

    /// <summary>
    /// Window-style values used by EmbedWindow to turn the host's top-level window into a child
    /// window.
    /// </summary>
    private const int GwlStyle = -16;
    private const int WsChild = 0x40000000;
    private const int WsPopup = unchecked((int)0x80000000);
    private const int WsCaption = 0x00C00000;
    private const int WsThickFrame = 0x00040000;
    private const int SwShow = 5;

    [DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
    private static extern nint SetParent(nint child, nint newParent);

    [DllImport("user32.dll", EntryPoint = "MoveWindow", SetLastError = true)]
    private static extern bool MoveWindow(nint window, int x, int y, int width, int height, bool repaint);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(nint window, int command);

    [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
    private static extern int GetWindowLong(nint window, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
    private static extern int SetWindowLong(nint window, int index, int value);

    private static readonly ILogger logger = LoggingManager.GetLoggerForCurrentType();

    public CefView(string name, System.Action onGone)
    {
        this.name = name;
        this.onGone = onGone;
        this.page = new CefView.Page(this);
    }

    internal bool IsReady
    {
        get { return ready; }
    }

    internal string PendingJson
    {
        get { return pendingJson; }
    }

    internal string Url
    {
        get { return url; }
    }

    internal bool IsNavigating
    {
        get { return navigating; }
    }

    internal nint WindowHandle
    {
        get { return windowHandle; }
    }

    /// <summary>
    /// True only when the view is registered, has not been closed, and HostClient reports it is
    /// running.
    /// </summary>
    public bool IsAlive
    {
        get
        {
            if (viewId < 0 || closed)
            {
                return false;
            }
            return HostClient.IsRunning;
        }
    }

    internal bool IsAttached
    {
        get { return attached && windowHandle != System.IntPtr.Zero; }
    }

    /// <summary>
    /// Clears closed so that a closed view can be attached again. A failed registration calls
    /// onGone and stops. Switching to another control first unhooks the old one. If the native
    /// window already exists it is embedded now; otherwise OnWindowCreated embeds it later.
    /// </summary>
    public void Attach(Windows.Control control)
    {
        closed = false;
        if (viewId < 0)
        {
            viewId = HostClient.Register(this);
            if (viewId < 0)
            {
                if (onGone != null)
                {
                    onGone();
                }
                return;
            }
        }
        if (parent != control)
        {
            Detach();
            parent = control;
            resizeHandler = delegate (object sender, System.EventArgs e) { ResizeWindow(); };
            parent.ClientSizeChanged += resizeHandler;
            parent.HandleDestroyed += OnParentHandleDestroyed;
            attached = false;
        }
        if (windowHandle != System.IntPtr.Zero)
        {
            EmbedWindow();
        }
    }

    /// <summary>
    /// A change of site or database (database compared without case) drops the queued JSON, so data
    /// meant for one context is not sent to another. origin keeps only the scheme, host and port.
    /// If the same address is already loaded in a registered view, only site and database are
    /// updated and nothing is sent. new Uri throws for an address that is not absolute.
    /// </summary>
    public void Navigate(string address, Draroro.Sage200.Assistant.IAssistantSite newSite, string newDatabase)
    {
        bool sameSite = site == newSite;
        bool sameDatabase = string.Equals(database, newDatabase, System.StringComparison.OrdinalIgnoreCase);
        if (!sameSite || !sameDatabase)
        {
            pendingJson = null;
        }
        site = newSite;
        database = newDatabase;
        origin = new System.Uri(address).GetLeftPart(System.UriPartial.Authority);
        if (string.Equals(url, address, System.StringComparison.Ordinal) && viewId >= 0)
        {
            return;
        }
        ready = false;
        url = address;
        navigating = true;
        HostClient.Send(new Draroro.Sage200.Assistant.HostMessage
        {
            Type = ma.egt(18266),
            ViewId = viewId,
            Url = address,
            Origin = origin,
            SignsIn = newSite != null,
        });
    }

    public void Focus()
    {
        if (IsAlive)
        {
            HostClient.Send(Draroro.Sage200.Assistant.HostMessage.Create(ma.egt(18218), viewId));
        }
    }

    /// <summary>
    /// Sends at once if the page is ready and the view is alive; otherwise the payload waits for
    /// the ready message.
    /// </summary>
    public void Deliver(string json)
    {
        pendingJson = json;
        FlushPendingJson();
    }

    /// <summary>
    /// Resets all page and window state, unhooks the parent, resolves outstanding requests, then
    /// asks HostClient to close the view. A later Attach registers a new view id.
    /// </summary>
    public void Close()
    {
        closed = true;
        pendingJson = null;
        ready = false;
        url = null;
        navigating = false;
        attached = false;
        windowHandle = System.IntPtr.Zero;
        Detach();
        parent = null;
        FailPending();
        if (viewId >= 0)
        {
            HostClient.CloseView(viewId);
            viewId = -1;
        }
    }

    /// <summary>
    /// When the view is not alive, returns an already completed task with a fixed result instead of
    /// a failed one, so callers awaiting it never hang.
    /// </summary>
    internal System.Threading.Tasks.Task<string> RunStep(string code)
    {
        if (!IsAlive)
        {
            return System.Threading.Tasks.Task.FromResult(ma.egt(18053));
        }
        return Send(id => new Draroro.Sage200.Assistant.HostMessage
        {
            Type = ma.egt(16975),
            ViewId = viewId,
            Id = id,
            Code = code,
        });
    }

    internal System.Threading.Tasks.Task CaptureScreenshot(string path)
    {
        if (!IsAlive)
        {
            return System.Threading.Tasks.Task.FromResult(ma.egt(18074));
        }
        return Send(id => new Draroro.Sage200.Assistant.HostMessage
        {
            Type = ma.egt(16978),
            ViewId = viewId,
            Id = id,
            Path = path,
        });
    }

    /// <summary>
    /// Stores the completion before sending, so a reply that arrives quickly still finds it in
    /// Complete. The task finishes only through Complete or FailPending; it has no timeout.
    /// </summary>
    private System.Threading.Tasks.Task<string> Send(System.Func<int, Draroro.Sage200.Assistant.HostMessage> createMessage)
    {
        int next = lastRequestId + 1;
        lastRequestId = next;
        int id = next;
        System.Threading.Tasks.TaskCompletionSource<string> completion = new System.Threading.Tasks.TaskCompletionSource<string>();
        pending[id] = completion;
        HostClient.Send(createMessage(id));
        return completion.Task;
    }

    /// <summary>
    /// Returns false for an unknown id or an id already answered. A null result is replaced with a
    /// fixed string, so awaiting callers never get null.
    /// </summary>
    internal bool Complete(int id, string result)
    {
        if (!pending.TryGetValue(id, out System.Threading.Tasks.TaskCompletionSource<string> completion))
        {
            return false;
        }
        pending.Remove(id);
        completion.TrySetResult(result ?? ma.egt(16780));
        return true;
    }

    private void FailPending()
    {
        // The values are copied to a list before the loop, and TrySetResult does not throw if a
        // task is already finished.
        foreach (System.Threading.Tasks.TaskCompletionSource<string> completion in new System.Collections.Generic.List<System.Threading.Tasks.TaskCompletionSource<string>>(pending.Values))
        {
            completion.TrySetResult(ma.egt(16750));
        }
        pending.Clear();
    }

    /// <summary>
    /// Ends the navigating state. The window is embedded only if a parent is set; otherwise the
    /// next Attach embeds it.
    /// </summary>
    internal void OnWindowCreated(nint handle)
    {
        windowHandle = handle;
        navigating = false;
        if (parent != null)
        {
            EmbedWindow();
        }
    }

    internal void OnPageReset()
    {
        ready = false;
        navigating = false;
    }

    internal void OnStartFailed()
    {
        url = null;
        navigating = false;
        if (onGone != null)
        {
            onGone();
        }
    }

    /// <summary>
    /// Unlike Close, this keeps the parent hooked and does not call CloseView. Because viewId
    /// becomes -1, the next Attach registers again.
    /// </summary>
    internal void OnViewLost()
    {
        navigating = false;
        attached = false;
        windowHandle = System.IntPtr.Zero;
        url = null;
        ready = false;
        viewId = -1;
        FailPending();
    }

    /// <summary>
    /// Malformed messages are ignored. The first kind checked is the ready handshake, and the next
    /// two are link and download requests. Every other kind, with its full raw JSON, goes to the
    /// site, or is dropped when no site is set.
    /// </summary>
    internal void OnPageMessage(string json)
    {
        CefView.PageMessage message = CefView.PageMessage.Parse(json);
        if (message == null)
        {
            return;
        }
        if (message.Kind == ma.egt(16557))
        {
            // The greeting, which contains site.Hello() when that is non-empty, is sent before
            // FlushPendingJson, so the page receives it ahead of any queued payload.
            ready = true;
            string hello = site == null ? null : site.Hello();
            HostClient.Send(new Draroro.Sage200.Assistant.HostMessage
            {
                Type = ma.egt(16567),
                ViewId = viewId,
                Json = ma.egt(16570) + (string.IsNullOrEmpty(hello) ? string.Empty : ma.egt(16482) + hello) + ma.egt(16480),
            });
            FlushPendingJson();
            return;
        }
        if (message.Kind == ma.egt(16486))
        {
            if (!PageLinks.Open(message.Url))
            {
                logger.Warn(ma.egt(16489));
            }
            return;
        }
        if (message.Kind == ma.egt(17119))
        {
            if (!PageLinks.Download(message.Url))
            {
                logger.Warn(ma.egt(17042));
            }
            return;
        }
        if (site != null)
        {
            site.Receive(message.Kind, json, page);
        }
    }

    private void FlushPendingJson()
    {
        if (!ready || pendingJson == null || !IsAlive)
        {
            return;
        }
        HostClient.Send(new Draroro.Sage200.Assistant.HostMessage
        {
            Type = ma.egt(16981),
            ViewId = viewId,
            Json = pendingJson,
        });
        // Cleared only after the send, so a payload held back by an earlier check stays queued.
        pendingJson = null;
    }

    private void EmbedWindow()
    {
        try
        {
            Windows.Control control = parent;
            // Returns early without error when there is no usable parent or no native window yet.
            if (control == null || parent.IsDisposed || !parent.IsHandleCreated || windowHandle == System.IntPtr.Zero)
            {
                return;
            }
            int style = GetWindowLong(windowHandle, GwlStyle);
            // Removes the popup, caption and sizing-frame bits and sets WS_CHILD before SetParent,
            // so the window becomes a borderless child of the control.
            style = style & ~(WsPopup | WsCaption | WsThickFrame) | WsChild;
            SetWindowLong(windowHandle, GwlStyle, style);
            SetParent(windowHandle, parent.Handle);
            attached = true;
            ResizeWindow();
            ShowWindow(windowHandle, SwShow);
        }
        catch (System.Exception ex)
        {
            // Exceptions are logged and not rethrown, because this runs from Attach and from host
            // callbacks.
            logger.Error(ma.egt(16984) + name + ma.egt(17016), ex);
        }
    }

    private void ResizeWindow()
    {
        Windows.Control control;
        if (!attached || windowHandle == System.IntPtr.Zero || (control = parent) == null || control.IsDisposed || !control.IsHandleCreated)
        {
            return;
        }
        System.Drawing.Size size = control.ClientSize;
        // Fills the control's client area from its top-left corner; runs again on every
        // ClientSizeChanged.
        MoveWindow(windowHandle, 0, 0, size.Width, size.Height, true);
    }

    /// <summary>
    /// Only unhooks events and swallows any exception while doing so. Callers set parent
    /// themselves.
    /// </summary>
    private void Detach()
    {
        Windows.Control control = parent;
        if (control == null)
        {
            return;
        }
        try
        {
            if (resizeHandler != null)
            {
                control.ClientSizeChanged -= resizeHandler;
            }
            control.HandleDestroyed -= OnParentHandleDestroyed;
        }
        catch (System.Exception)
        {
        }
        resizeHandler = null;
    }

    private void OnParentHandleDestroyed(object sender, System.EventArgs e)
    {
        // Stops ResizeWindow from moving the window. Embedding again needs another Attach or
        // OnWindowCreated.
        attached = false;
    }

    internal static bool IsHostAvailable()
    {
        return HostProgram.Locate() != null;
    }
}
