// Stands in for IIS: a request and its answer as plain data, handed between WebHost's domain, which holds the HttpListener,
// and the site's domain, which answers it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace WebHost
{
	[Serializable]
	public class SiteRequest
	{
		public string Method, RawUrl, Version, RemoteAddress, LocalAddress;
		public Uri Url;
		public int RemotePort, LocalPort;
		public bool IsSecure;
		public NameValueCollection Headers;
		public byte[] Body;

		public SiteRequest(HttpListenerRequest request)
		{
			Method = request.HttpMethod;
			RawUrl = request.RawUrl;
			Url = request.Url;
			Version = "HTTP/" + request.ProtocolVersion;
			RemoteAddress = request.RemoteEndPoint.Address.ToString();
			RemotePort = request.RemoteEndPoint.Port;
			LocalAddress = request.LocalEndPoint.Address.ToString();
			LocalPort = request.LocalEndPoint.Port;
			IsSecure = request.IsSecureConnection;
			Headers = new NameValueCollection(request.Headers);
			using (var body = new MemoryStream())
			{
				request.InputStream.CopyTo(body);
				Body = body.ToArray();
			}
		}
	}

	[Serializable]
	public class SiteResponse
	{
		public int Status = 200;
		public string Description = "OK";
		public List<string[]> Headers = new List<string[]>();
		public byte[] Body = new byte[0];

		public void WriteTo(HttpListenerResponse response)
		{
			response.StatusCode = Status;
			response.StatusDescription = Description;
			foreach (var header in Headers)
			{
				if (string.Equals(header[0], "Content-Type", StringComparison.OrdinalIgnoreCase))
					response.ContentType = header[1];
				else
					response.Headers.Add(header[0], header[1]);
			}
			response.ContentLength64 = Body.Length;
			response.OutputStream.Write(Body, 0, Body.Length);
			response.Close();
		}
	}
}
