// Stands in for IIS's worker request: one HttpListener request/response as ASP.NET's HttpWorkerRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace WebHost
{
	internal class ListenerWorkerRequest : HttpWorkerRequest
	{
		private readonly HttpListenerContext _context;
		private readonly byte[] _body;
		private readonly MemoryStream _output = new MemoryStream();

		public ListenerWorkerRequest(HttpListenerContext context)
		{
			_context = context;
			using (var body = new MemoryStream())
			{
				context.Request.InputStream.CopyTo(body);
				_body = body.ToArray();
			}
		}

		public override string GetUriPath() { return _context.Request.Url.AbsolutePath; }
		public override string GetFilePath() { return GetUriPath(); }
		public override string GetPathInfo() { return string.Empty; }
		public override string GetQueryString() { var q = _context.Request.Url.Query; return q.Length > 0 ? q.Substring(1) : string.Empty; }
		public override string GetRawUrl() { return _context.Request.RawUrl; }
		public override string GetHttpVerbName() { return _context.Request.HttpMethod; }
		public override string GetHttpVersion() { return "HTTP/" + _context.Request.ProtocolVersion; }
		public override string GetRemoteAddress() { return _context.Request.RemoteEndPoint.Address.ToString(); }
		public override int GetRemotePort() { return _context.Request.RemoteEndPoint.Port; }
		public override string GetLocalAddress() { return _context.Request.LocalEndPoint.Address.ToString(); }
		public override int GetLocalPort() { return _context.Request.LocalEndPoint.Port; }
		public override string GetServerName() { return _context.Request.Url.Host; }
		public override string GetProtocol() { return _context.Request.Url.Scheme; }
		public override bool IsSecure() { return _context.Request.IsSecureConnection; }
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
			return _context.Request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return _context.Request.Headers[name];
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			var headers = new List<string[]>();
			foreach (string name in _context.Request.Headers.AllKeys)
			{
				if (GetKnownRequestHeaderIndex(name) < 0)
					headers.Add(new[] { name, _context.Request.Headers[name] });
			}
			return headers.ToArray();
		}

		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override int GetPreloadedEntityBodyLength() { return _body.Length; }
		public override int GetTotalEntityBodyLength() { return _body.Length; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

		public override void SendStatus(int statusCode, string statusDescription)
		{
			_context.Response.StatusCode = statusCode;
			_context.Response.StatusDescription = statusDescription;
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
			if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
				_context.Response.ContentType = value;
			else
				_context.Response.Headers.Add(name, value);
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

		public override void FlushResponse(bool finalFlush)
		{
		}

		public override void EndOfRequest()
		{
			try
			{
				_context.Response.ContentLength64 = _output.Length;
				_output.Position = 0;
				_output.CopyTo(_context.Response.OutputStream);
				_context.Response.Close();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
			}
		}
	}
}
