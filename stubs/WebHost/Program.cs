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
		private static readonly object Start = new object();
		private static SiteHost _host;
		private static volatile SiteHost _answered;     // the domain that has answered a request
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
			while (true)
			{
				var host = Host();
				try
				{
					host.Ping();
				}
				catch (AppDomainUnloadedException)
				{
					Ended(host);    // the site recycled (Web.config or bin changed): serve it from a new domain
				}
				Thread.Sleep(500);
			}
		}

		private static SiteHost Host()
		{
			lock (Gate)
			{
				if (_host == null)
				{
					_host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), _path, _site);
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

		// The site's current domain answers; one that is ending passes the request on to the next. A new domain answers its
		// first request alone: Mono fails to load a type that two threads are the first to use at once in a domain, and the
		// domain keeps that failure.
		private static SiteResponse Send(SiteRequest request)
		{
			while (true)
			{
				var host = Host();
				try
				{
					SiteResponse response;
					if (_answered == host)
						response = host.Process(request);
					else
						lock (Start)
						{
							response = host.Process(request);
							if (response != null)
								_answered = host;
						}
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
			try
			{
				Send(new SiteRequest(context.Request)).WriteTo(context.Response);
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
