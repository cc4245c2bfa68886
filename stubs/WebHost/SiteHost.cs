// Stands in for IIS: lives in the site's ASP.NET AppDomain and hands each request that WebHost's listener takes to HttpRuntime.
using System;
using System.Reflection;
using System.Threading;
using System.Web;

namespace WebHost
{
	public class SiteHost : MarshalByRefObject
	{
		// Set by HttpRuntime.UnloadAppDomain: from then on the domain drops the requests it is given.
		private static readonly FieldInfo DomainUnloading = typeof(HttpRuntime).GetField("domainUnloading", BindingFlags.NonPublic | BindingFlags.Static);
		private readonly object _gate = new object();
		private int _pending;

		/// <summary>WebHost's, told when this domain ends.</summary>
		public Program.Ending Ending { get; set; }

		public SiteHost()
		{
			// While the domain ends, the requests it took finish here (at most 90 s, IIS's shutdown time limit).
			AppDomain.CurrentDomain.DomainUnload += (s, e) =>
			{
				lock (_gate)
					while (_pending > 0 && Monitor.Wait(_gate, TimeSpan.FromSeconds(90))) { }
				Ending?.Run();
			};
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Ping()
		{
		}

		/// <summary>The answer to one request, or null when this domain is ending and the next one must answer it.</summary>
		public SiteResponse Process(SiteRequest request)
		{
			lock (_gate)
				_pending++;
			try
			{
				var worker = new ListenerWorkerRequest(request);
				HttpRuntime.ProcessRequest(worker);
				if (!worker.Started && !worker.Ended.WaitOne(0) && (bool)DomainUnloading.GetValue(null))
					return null;
				worker.Ended.WaitOne();
				return worker.Response;
			}
			finally
			{
				lock (_gate)
				{
					_pending--;
					Monitor.PulseAll(_gate);
				}
			}
		}
	}
}
