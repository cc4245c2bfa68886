// Stands in for IIS's worker request: in the site's domain, one request that WebHost's HttpListener took, as ASP.NET's
// HttpWorkerRequest; the answer is gathered into a SiteResponse for the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;

namespace WebHost
{
	internal class ListenerWorkerRequest : HttpWorkerRequest
	{
		private readonly SiteRequest _request;
		private readonly MemoryStream _output = new MemoryStream();
		public readonly SiteResponse Response = new SiteResponse();
		public readonly ManualResetEvent Ended = new ManualResetEvent(false);
		public bool Started;        // HttpRuntime took it (a domain that is ending drops a request untouched)

		public ListenerWorkerRequest(SiteRequest request)
		{
			_request = request;
		}

		public override string GetUriPath() { return _request.Url.AbsolutePath; }
		public override string GetFilePath() { return GetUriPath(); }
		public override string GetPathInfo() { return string.Empty; }
		public override string GetQueryString() { var q = _request.Url.Query; return q.Length > 0 ? q.Substring(1) : string.Empty; }
		public override string GetRawUrl() { return _request.RawUrl; }
		public override string GetHttpVerbName() { return _request.Method; }
		public override string GetHttpVersion() { return _request.Version; }
		public override string GetRemoteAddress() { return _request.RemoteAddress; }
		public override int GetRemotePort() { return _request.RemotePort; }
		public override string GetLocalAddress() { return _request.LocalAddress; }
		public override int GetLocalPort() { return _request.LocalPort; }
		public override string GetServerName() { return _request.Url.Host; }
		public override string GetProtocol() { return _request.Url.Scheme; }
		public override bool IsSecure() { return _request.IsSecure; }
		public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
		public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
		public override string GetFilePathTranslated() { return MapPath(GetFilePath()); }

		public override string MapPath(string virtualPath)
		{
			string relative = virtualPath.StartsWith(GetAppPath()) ? virtualPath.Substring(GetAppPath().Length) : virtualPath;
			return Path.Combine(HttpRuntime.AppDomainAppPath, relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
		}

		public override string GetKnownRequestHeader(int index)
		{
			return _request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return _request.Headers[name];
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			var headers = new List<string[]>();
			foreach (string name in _request.Headers.AllKeys)
			{
				if (GetKnownRequestHeaderIndex(name) < 0)
					headers.Add(new[] { name, _request.Headers[name] });
			}
			return headers.ToArray();
		}

		public override byte[] GetPreloadedEntityBody() { return _request.Body; }
		public override int GetPreloadedEntityBodyLength() { return _request.Body.Length; }
		public override int GetTotalEntityBodyLength() { return _request.Body.Length; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

		public override void SendStatus(int statusCode, string statusDescription)
		{
			Response.Status = statusCode;
			Response.Description = statusDescription;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			// HttpListener writes the framing headers itself.
			if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Keep-Alive", StringComparison.OrdinalIgnoreCase))
				return;
			Response.Headers.Add(new[] { name, value });
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			_output.Write(data, 0, length);
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (var file = File.OpenRead(filename))
				Copy(file, offset, length);
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
				Copy(file, offset, length);
		}

		private void Copy(FileStream file, long offset, long length)
		{
			file.Seek(offset, SeekOrigin.Begin);
			var buffer = new byte[length < 0 ? file.Length - offset : length];
			_output.Write(buffer, 0, file.Read(buffer, 0, buffer.Length));
		}

		public override void SetEndOfSendNotification(EndOfSendNotification callback, object extraData)
		{
			Started = true;
			base.SetEndOfSendNotification(callback, extraData);
		}

		// The runtime's error answers end with the final flush and no EndOfRequest.
		public override void FlushResponse(bool finalFlush)
		{
			if (finalFlush)
				EndOfRequest();
		}

		public override void EndOfRequest()
		{
			Response.Body = _output.ToArray();
			Ended.Set();
		}
	}
}
