// Stands in for IIS: lives in the site's ASP.NET AppDomain, takes requests from HttpListener and hands each to HttpRuntime.
using System;
using System.Net;
using System.Web;

namespace WebHost
{
	public class SiteHost : MarshalByRefObject
	{
		private HttpListener _listener;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Ping()
		{
		}

		public void Start(string prefix)
		{
			_listener = new HttpListener();
			_listener.Prefixes.Add(prefix);
			_listener.Start();
			AppDomain.CurrentDomain.DomainUnload += (s, e) => _listener.Close();
			_listener.BeginGetContext(OnContext, null);
		}

		private void OnContext(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(result);
			}
			catch (Exception)
			{
				return;         // listener closed
			}

			_listener.BeginGetContext(OnContext, null);
			try
			{
				HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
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
