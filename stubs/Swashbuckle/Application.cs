// Stands in for classic Swashbuckle's Swashbuckle.Application namespace: EnableSwagger/EnableSwaggerUi on
// HttpConfiguration, their config builders, and the two routes swagger/docs/{apiVersion} (the Swagger 2.0
// document built from Web API's ApiExplorer) and swagger/ui/{*assetPath} (a plain page listing the operations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
	public static class HttpConfigurationExtensions
	{
		public const string DefaultRouteTemplate = "swagger/docs/{apiVersion}";

		public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
		{
			var config = new SwaggerDocsConfig();
			configure?.Invoke(config);

			httpConfig.Routes.MapHttpRoute("swagger_docs" + DefaultRouteTemplate, DefaultRouteTemplate, null,
				new { apiVersion = @".+" }, new SwaggerDocsHandler(config, httpConfig));

			return new SwaggerEnabledConfiguration(httpConfig, config);
		}
	}

	public class SwaggerDocsConfig
	{
		internal string Version = "v1";
		internal string Title = "API";
		internal bool FullTypeNames;
		internal readonly Dictionary<string, SecurityScheme> SecurityDefinitions = new Dictionary<string, SecurityScheme>();
		internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();
		internal readonly List<Func<IOperationFilter>> OperationFilters = new List<Func<IOperationFilter>>();

		public void SingleApiVersion(string version, string title)
		{
			Version = version;
			Title = title;
		}

		public ApiKeySchemeBuilder ApiKey(string name)
		{
			var scheme = new SecurityScheme { type = "apiKey" };
			SecurityDefinitions[name] = scheme;
			return new ApiKeySchemeBuilder(scheme);
		}

		public void UseFullTypeNameInSchemaIds()
		{
			FullTypeNames = true;
		}

		public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new()
		{
			DocumentFilters.Add(() => new TFilter());
		}

		public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new()
		{
			OperationFilters.Add(() => new TFilter());
		}

		/// <summary>The document for one request: every described action, its operation filters, then the document filters.</summary>
		internal SwaggerDocument GetSwagger(HttpRequestMessage request, IApiExplorer apiExplorer)
		{
			var registry = new SchemaRegistry(FullTypeNames);
			var root = request.GetRequestContext()?.VirtualPathRoot ?? "/";
			var doc = new SwaggerDocument
			{
				info = new Info { version = Version, title = Title },
				host = request.RequestUri.Authority,
				basePath = root,
				schemes = new List<string> { request.RequestUri.Scheme },
				paths = new SortedDictionary<string, PathItem>(StringComparer.Ordinal),
				securityDefinitions = SecurityDefinitions.Count == 0 ? null : SecurityDefinitions
			};

			foreach (var api in apiExplorer.ApiDescriptions.OrderBy(a => a.RelativePath, StringComparer.Ordinal))
			{
				string path = "/" + (api.RelativePath ?? "").Split('?')[0];
				PathItem item;
				if (!doc.paths.TryGetValue(path, out item))
					doc.paths[path] = item = new PathItem();

				var operation = CreateOperation(api, registry);
				foreach (var filter in OperationFilters)
					filter().Apply(operation, registry, api);

				// In this stub, a second action with the same path and verb overwrites the first,
				// so the action whose relative path sorts later wins. Paths that differ only after
				// '?' collide this way. Swashbuckle instead throws a NotSupportedException for
				// such conflicting actions unless a conflict resolver is configured.
				switch (api.HttpMethod.Method.ToLowerInvariant())
				{
					case "get": item.get = operation; break;
					case "put": item.put = operation; break;
					case "post": item.post = operation; break;
					case "delete": item.delete = operation; break;
					case "options": item.options = operation; break;
					case "head": item.head = operation; break;
					case "patch": item.patch = operation; break;
				}
			}

			foreach (var filter in DocumentFilters)
				filter().Apply(doc, registry, apiExplorer);

			doc.definitions = registry.Definitions;
			return doc;
		}

		private static Operation CreateOperation(ApiDescription api, SchemaRegistry registry)
		{
			var action = api.ActionDescriptor;
			var operation = new Operation
			{
				tags = new List<string> { action.ControllerDescriptor.ControllerName },
				operationId = action.ControllerDescriptor.ControllerName + "_" + action.ActionName,
				summary = api.Documentation,
				parameters = new List<Parameter>(),
				responses = new Dictionary<string, Response>()
			};

			string template = api.Route.RouteTemplate ?? "";
			foreach (var p in api.ParameterDescriptions)
			{
				var type = p.ParameterDescriptor?.ParameterType ?? typeof(string);
				var parameter = new Parameter { name = p.Name, description = p.Documentation };
				if (p.Source == ApiParameterSource.FromBody)
				{
					parameter.@in = "body";
					parameter.schema = registry.GetOrRegister(type);
					parameter.required = true;
				}
				else
				{
					bool inPath = (api.RelativePath ?? "").Split('?')[0].IndexOf("{" + p.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
					parameter.@in = inPath ? "path" : "query";
					parameter.required = inPath || (p.ParameterDescriptor != null && !p.ParameterDescriptor.IsOptional);
					var schema = SchemaRegistry.Primitive(type) ?? new Schema { type = "string" };
					parameter.type = schema.type;
					parameter.format = schema.format;
				}
				operation.parameters.Add(parameter);
			}

			// Void actions get a 200 OK here with no schema, whereas Swashbuckle describes a void
			// action with a 204 No Content response.
			var responseType = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
			if (responseType == null || responseType == typeof(void) || typeof(IHttpActionResult).IsAssignableFrom(responseType) || typeof(HttpResponseMessage).IsAssignableFrom(responseType))
				operation.responses["200"] = new Response { description = "OK" };
			else
				operation.responses["200"] = new Response { description = "OK", schema = registry.GetOrRegister(responseType) };

			return operation;
		}
	}

	public class ApiKeySchemeBuilder
	{
		private readonly SecurityScheme _scheme;

		internal ApiKeySchemeBuilder(SecurityScheme scheme)
		{
			_scheme = scheme;
		}

		public ApiKeySchemeBuilder Description(string description)
		{
			_scheme.description = description;
			return this;
		}

		public ApiKeySchemeBuilder Name(string name)
		{
			_scheme.name = name;
			return this;
		}

		public ApiKeySchemeBuilder In(string @in)
		{
			_scheme.@in = @in;
			return this;
		}
	}

	public class SwaggerEnabledConfiguration
	{
		public const string DefaultRouteTemplate = "swagger/ui/{*assetPath}";

		private readonly HttpConfiguration _httpConfig;
		private readonly SwaggerDocsConfig _docsConfig;

		internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
		{
			_httpConfig = httpConfig;
			_docsConfig = docsConfig;
		}

		public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
		{
			var config = new SwaggerUiConfig();
			configure?.Invoke(config);

			_httpConfig.Routes.MapHttpRoute("swagger_ui" + DefaultRouteTemplate, DefaultRouteTemplate, null, null,
				new SwaggerUiHandler(config, _docsConfig, _httpConfig));
			_httpConfig.Routes.MapHttpRoute("swagger_ui_shortcut", "swagger", null, null,
				new RedirectHandler("swagger/ui/index"));
		}
	}

	public class SwaggerUiConfig
	{
		internal string ApiKeyName;
		internal string ApiKeyIn;

		public void EnableApiKeySupport(string name, string apiKeyIn)
		{
			ApiKeyName = name;
			ApiKeyIn = apiKeyIn;
		}
	}

	internal class SwaggerDocsHandler : HttpMessageHandler
	{
		private readonly SwaggerDocsConfig _config;
		private readonly HttpConfiguration _httpConfig;

		public SwaggerDocsHandler(SwaggerDocsConfig config, HttpConfiguration httpConfig)
		{
			_config = config;
			_httpConfig = httpConfig;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// The {apiVersion} route value is never read, so any version returns the one document
			// set by SingleApiVersion; Swashbuckle answers 404 for an API version it does not
			// know.
			var doc = _config.GetSwagger(request, _httpConfig.Services.GetApiExplorer());
			var json = JsonConvert.SerializeObject(doc, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented });
			return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
		}
	}

	internal class SwaggerUiHandler : HttpMessageHandler
	{
		private readonly SwaggerUiConfig _config;
		private readonly SwaggerDocsConfig _docsConfig;
		private readonly HttpConfiguration _httpConfig;

		public SwaggerUiHandler(SwaggerUiConfig config, SwaggerDocsConfig docsConfig, HttpConfiguration httpConfig)
		{
			_config = config;
			_docsConfig = docsConfig;
			_httpConfig = httpConfig;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Swashbuckle serves the swagger-ui JavaScript application and its embedded assets
			// under this route. This stub ignores the asset path and answers every request with
			// one HTML table of the operations, and the API key setting only adds a line of text
			// to it.
			var doc = _docsConfig.GetSwagger(request, _httpConfig.Services.GetApiExplorer());
			var html = new StringBuilder();
			html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(doc.info.title)).Append("</title></head><body>");
			html.Append("<h1>").Append(WebUtility.HtmlEncode(doc.info.title)).Append(' ').Append(WebUtility.HtmlEncode(doc.info.version)).Append("</h1>");
			html.Append("<p><a href=\"../docs/").Append(WebUtility.HtmlEncode(doc.info.version)).Append("\">Swagger document</a>");
			if (_config.ApiKeyName != null)
				html.Append(" - send the token in the ").Append(WebUtility.HtmlEncode(_config.ApiKeyName)).Append(' ').Append(WebUtility.HtmlEncode(_config.ApiKeyIn));
			html.Append("</p><table>");
			foreach (var path in doc.paths)
			{
				var operations = new[] { ("GET", path.Value.get), ("PUT", path.Value.put), ("POST", path.Value.post), ("DELETE", path.Value.delete), ("OPTIONS", path.Value.options), ("HEAD", path.Value.head), ("PATCH", path.Value.patch) };
				foreach (var (verb, operation) in operations.Where(o => o.Item2 != null))
				{
					html.Append("<tr><td>").Append(verb).Append("</td><td>").Append(WebUtility.HtmlEncode(path.Key)).Append("</td><td>")
						.Append(WebUtility.HtmlEncode(operation.summary ?? "")).Append("</td></tr>");
				}
			}
			html.Append("</table></body></html>");
			return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html") });
		}
	}

	internal class RedirectHandler : HttpMessageHandler
	{
		private readonly string _target;

		public RedirectHandler(string target)
		{
			_target = target;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var response = new HttpResponseMessage(HttpStatusCode.MovedPermanently);
			response.Headers.Location = new Uri(request.RequestUri, (request.GetRequestContext()?.VirtualPathRoot ?? "/").TrimEnd('/') + "/" + _target);
			return Task.FromResult(response);
		}
	}
}
