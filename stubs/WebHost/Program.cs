// Stands in for IIS: HttpListener on 127.0.0.1:PORT -> ApplicationHost.CreateApplicationHost -> HttpRuntime.ProcessRequest,
// serving one ASP.NET site folder at its virtual path (IIS's application path; default "/").
// Usage: mono WebHost.exe <site folder> [port] [virtual path]
using System;
using System.IO;
using System.Threading;
using System.Web.Hosting;

namespace WebHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: mono WebHost.exe <site folder> [port] [virtual path]");
				return 2;
			}

			string site = Path.GetFullPath(args[0]);
			int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
			string path = "/" + (args.Length > 2 ? args[2].Trim('/') : "");
			string prefix = "http://127.0.0.1:" + port + path.TrimEnd('/') + "/";

			// ApplicationHost loads the host type from the site's bin.
			string self = typeof(Program).Assembly.Location;
			string copy = Path.Combine(site, "bin", Path.GetFileName(self));
			if (!File.Exists(copy) || File.ReadAllBytes(copy).Length != new FileInfo(self).Length || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(self))
				File.Copy(self, copy, true);

			SiteHost host = null;
			while (true)
			{
				try
				{
					if (host == null)
					{
						host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), path, site);
						host.Start(prefix);
						Console.WriteLine("Serving " + site + " on " + prefix);
					}
					host.Ping();
				}
				catch (AppDomainUnloadedException)
				{
					// The site recycled (Web.config or bin changed): serve it from a new domain.
					host = null;
					continue;
				}
				Thread.Sleep(500);
			}
		}
	}
}
