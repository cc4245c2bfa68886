// Stands in for IIS: HttpListener on 127.0.0.1:PORT -> ApplicationHost.CreateApplicationHost -> HttpRuntime.ProcessRequest,
// serving one ASP.NET site folder at its virtual path (IIS's application path; default "/"). The listener stays in this
// domain while the site recycles: a request the ending domain does not take waits for the new domain.
// Usage: mono WebHost.exe <site folder> [port] [virtual path]
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace WebHost
{
	public static class Program
	{
		private static readonly object Gate = new object();
		private static readonly object Turn = new object();
		private static SiteHost _host;
		private static string _site, _path, _prefix;

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: mono WebHost.exe <site folder> [port] [virtual path]");
				return 2;
			}

			_site = Path.GetFullPath(args[0]);
			int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
			_path = "/" + (args.Length > 2 ? args[2].Trim('/') : "");
			_prefix = "http://127.0.0.1:" + port + _path.TrimEnd('/') + "/";

			// ApplicationHost loads the host type from the site's bin.
			string self = typeof(Program).Assembly.Location;
			string copy = Path.Combine(_site, "bin", Path.GetFileName(self));
			if (!File.Exists(copy) || File.ReadAllBytes(copy).Length != new FileInfo(self).Length || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(self))
				File.Copy(self, copy, true);

			Host();
			var listener = new HttpListener();
			listener.Prefixes.Add(_prefix);
			listener.Start();
			listener.BeginGetContext(OnContext, listener);
			Watch();
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		// Pings the site. A domain that unloads aborts the threads that are in it: another thread takes over.
		private static void Watch()
		{
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var host = Host();
						try
						{
							lock (Turn)
								if (host == _host)
									host.Ping();
						}
						catch (AppDomainUnloadedException)
						{
							Ended(host);    // the site recycled (Web.config or bin changed): serve it from a new domain
						}
						Thread.Sleep(500);
					}
				}
				catch (ThreadAbortException)
				{
					Watch();
				}
			}) { IsBackground = true }.Start();
		}

		private static SiteHost Host()
		{
			lock (Gate)
			{
				if (_host == null)
				{
					_host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), _path, _site);
					_host.Ending = new Ending(_host);
					Console.WriteLine("Serving " + _site + " on " + _prefix);
				}
				return _host;
			}
		}

		private static void Ended(SiteHost host)
		{
			lock (Gate)
				if (_host == host)
					_host = null;
		}

		// Called by a site's domain as it ends: from then on no request or ping enters it (Mono stops in native code when a
		// call enters a domain that is being freed).
		public sealed class Ending : MarshalByRefObject
		{
			private readonly SiteHost _host;

			public Ending(SiteHost host)
			{
				_host = host;
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}

			public void Run()
			{
				lock (Turn)
					Ended(_host);
			}
		}

		// The site's current domain answers; one that is ending passes the request on to the next. The site answers one
		// request at a time: Mono fails to load a type that two threads are the first to use at once in a domain (each domain
		// loads the site's assemblies anew), keeps that failure, and now and then stops in native code.
		private static SiteResponse Send(SiteRequest request)
		{
			while (true)
			{
				var host = Host();
				try
				{
					SiteResponse response;
					lock (Turn)
						response = host == _host ? host.Process(request) : null;
					if (response != null)
						return response;
				}
				catch (AppDomainUnloadedException)
				{
				}
				Ended(host);
			}
		}

		private static void OnContext(IAsyncResult result)
		{
			var listener = (HttpListener)result.AsyncState;
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
			}
			catch (Exception)
			{
				return;         // listener closed
			}

			listener.BeginGetContext(OnContext, listener);
			Answer(context, null);
		}

		// A domain that unloads aborts the threads that are in it: another thread answers the same request.
		private static void Answer(HttpListenerContext context, SiteRequest request)
		{
			try
			{
				request = request ?? new SiteRequest(context.Request);
				Send(request).WriteTo(context.Response);
			}
			catch (ThreadAbortException)
			{
				ThreadPool.QueueUserWorkItem(_ => Answer(context, request));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				context.Response.StatusCode = 500;
				context.Response.Close();
			}
		}
	}
}
