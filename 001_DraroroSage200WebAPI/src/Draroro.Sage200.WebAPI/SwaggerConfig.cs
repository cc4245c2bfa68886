/*
 * Configures the Swagger document and UI for the Web API, then reshapes the generated document
 * with filters. A document filter adds the form-encoded /oauth/token operation, which no
 * controller describes. Operation filters add header parameters: a fixed plugins key header, plus
 * any header declared through an attribute named SwaggerHeaderAttribute. Further filters mark
 * endpoints whose authorisation is not enforced and annotate the plugins controller's test-suite
 * operations. Swashbuckle runs the operation filters on each operation in the order they are
 * registered, so later filters see the earlier ones' edits.
 */
using Swashbuckle.Application;
using Swashbuckle.Swagger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Draroro.Sage200.WebAPI.Controllers;
using Draroro.Sage200.WebAPI.Models;

namespace Draroro.Sage200.WebAPI {
	/// <summary>
	/// Documents the OAuth token endpoint on the Swagger page.
	/// It lives in OAuthAuthorization owin middleware, not in a controller, so
	/// without this its request shape is invisible there:
	/// the name/password pair is form encoded ("Content-Type: application/x-www-form-urlencoded"),
	/// not JSON.
	/// </summary>
	internal class AuthTokenOperation : IDocumentFilter {
		/// <summary>
		/// Dictionary Add rejects a duplicate key, so this relies on no controller route already
		/// producing the /oauth/token path.
		/// </summary>
		public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer) {
			// Only grant_type is marked required, with password as its default. Username and
			// password stay optional form fields, and the password is shown masked.
			swaggerDoc.paths.Add("/oauth/token", new PathItem {
				post = new Operation {
					tags = new List<string> { "authorisation" },
					consumes = new List<string> { "application/x-www-form-urlencoded" },
					parameters = new List<Parameter> {
						new Parameter { type = "string", name = "grant_type", required = true, @in = "formData", @default = "password" },
						new Parameter { type = "string", name = "username", required = false, @in = "formData" },
						new Parameter { type = "string", name = "password", required = false, @in = "formData", format = "password" }
					},
					responses = new Dictionary<string, Response> {
						{ "200", new Response { schema = schemaRegistry.GetOrRegister(typeof(OAuthTokenResponse)) } }
					}
				}
			});
		}
	}

	/// <summary>
	/// The /oauth/token response shape.
	/// </summary>
	internal class OAuthTokenResponse {
		/// <summary>
		/// The JsonProperty names give the snake_case keys of the token response, and the
		/// registered Swagger schema shows those keys rather than the C# property names.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("access_token")]
		public string AccessToken { get; set; }

		[Newtonsoft.Json.JsonProperty("token_type")]
		public string TokenType { get; set; }

		[Newtonsoft.Json.JsonProperty("expires_in")]
		public long ExpiresIn { get; set; }
	}

	/// <summary>
	/// Adds the optional plugins key header to the operations of the plugins controller.
	/// Only operations on that controller are touched.
	/// </summary>
	internal class PluginsKeyHeaderParameter : IOperationFilter {
		public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) {
			// The match is on the exact controller type, so a subclass of it gets no header.
			if (apiDescription.ActionDescriptor.ControllerDescriptor.ControllerType != typeof(pluginsController)) {
				return;
			}

			// An action with no parameters has a null list, so one is created before adding.
			if (operation.parameters == null) {
				operation.parameters = new List<Parameter>();
			}

			// The header is added as optional, so callers can leave it out and send a bearer token
			// instead.
			operation.parameters.Add(new Parameter {
				name = "X-Plugins-Key",
				@in = "header",
				type = "string",
				required = false,
				description = "Plugins:RefreshKey from the host Web.config (or send a bearer token instead)"
			});
		}
	}

	/// <summary>
	/// Adds any header a controller or action declares via an attribute named
	/// SwaggerHeaderAttribute to the operation's Swagger parameters, with its description.
	/// The attribute is read by reflection (Name, Required, Description), so it may be
	/// declared in any assembly.
	/// </summary>
	internal class PluginHeaderParameters : IOperationFilter {
		/// <summary>
		/// Matching uses the short type name only, so attributes with this name from any namespace
		/// or assembly qualify.
		/// </summary>
		private const string AttributeTypeName = "SwaggerHeaderAttribute";

		public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) {
			var action = apiDescription.ActionDescriptor;

			if (action == null) {
				return;
			}

			var attributes = new List<object>();

			// If reading the attributes throws, the operation is left without any attribute
			// headers.
			try {
				// Action attributes are collected before controller ones. Because duplicates are
				// skipped later, a header declared on both keeps the action's Required and
				// Description.
				attributes.AddRange(action.GetCustomAttributes<System.Attribute>(inherit: true));

				if (action.ControllerDescriptor != null) {
					attributes.AddRange(action.ControllerDescriptor.GetCustomAttributes<System.Attribute>(inherit: true));
				}
			}
			catch (Exception) {
				return;
			}

			foreach (var attribute in attributes) {
				// The type-name comparison is exact and case-sensitive.
				if (attribute == null || (attribute.GetType().Name != AttributeTypeName)) {
					continue;
				}

				try {
					var attributeType = attribute.GetType();
					// The name is trimmed, and a null, empty or missing Name skips the attribute.
					var name = (attributeType.GetProperty("Name")?.GetValue(attribute) as string)?.Trim();

					if (String.IsNullOrEmpty(name)) {
						continue;
					}

					if (operation.parameters == null) {
						operation.parameters = new List<Parameter>();
					}

					// A header that is already listed is not added twice.
					bool alreadyDefined = false;

					foreach (var p in operation.parameters) {
						// Only header parameters count, compared case-insensitively.
						// "x-plugins-key" would therefore match the X-Plugins-Key already added by
						// the earlier filter, while a query parameter of the same name would not
						// block the header.
						if ((p.@in == "header") && String.Equals(p.name, name, StringComparison.OrdinalIgnoreCase)) {
							alreadyDefined = true;
							break;
						}
					}

					if (alreadyDefined) {
						continue;
					}

					// A missing or non-bool Required property counts as not required. A failure on
					// one attribute skips only that attribute.
					var requiredValue = attributeType.GetProperty("Required")?.GetValue(attribute);
					operation.parameters.Add(new Parameter {
						name = name,
						@in = "header",
						type = "string",
						required = (requiredValue is bool b) && b,
						description = attributeType.GetProperty("Description")?.GetValue(attribute) as string
					});
				}
				catch (Exception) {
				}
			}
		}
	}

	/// <summary>
	/// Marks, on the Swagger page, the endpoints that would require authorisation but
	/// do not enforce a token on this installation.
	/// </summary>
	internal class AuthorizationNoteOperationFilter : IOperationFilter {
		public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) {
			// Only actions that AuthPolicy says need authorisation, and whose controller type it
			// reports as not enforced, get the note. The note is appended to an existing summary
			// or becomes the whole summary.
			if (!AuthPolicy.RequiresAuthorization(apiDescription.ActionDescriptor)) {
				return;
			}

			if (AuthPolicy.IsEnforced(apiDescription.ActionDescriptor.ControllerDescriptor.ControllerType)) {
				return;
			}

			operation.summary = string.IsNullOrEmpty(operation.summary)
				? "(no token required on this installation)"
				: operation.summary + " (no token required on this installation)";
		}
	}

	/// <summary>
	/// Marks the /tests operations of the plugins controller on the Swagger page:
	/// the POST operations create and post real documents in the named company.
	/// </summary>
	internal class TestSuiteWarningFilter : IOperationFilter {
		/// <summary>
		/// This text follows the warning in every test POST description, ahead of any description
		/// the operation already had.
		/// </summary>
		private const string DatasetNote =
			"DATASET: every parameter from suite onward is OPTIONAL. Step 1 of the run, \"Discover dataset\", fills in whatever is left blank from the company's own master files (a live base-currency customer and supplier, the sales-trading warehouse with the most stock plus a second one, two plain stock items held there with free stock, a base-currency bank, the customer's default tax code and nominal, the first write-off category) and validates anything supplied: a supplied value is never replaced; an unusable one fails step 1 and every other step is skipped. Leave them all blank for a first run. The run record's Dataset and Dataset.Notes (GET tests/{runId}) show every value used and why it was chosen.";

		/// <summary>
		/// The keys are compared case-insensitively against the operation's parameter names.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, string> ParameterHelp =
			new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) {
				{ "company", "Required. A company listed in Plugins:TestCompanies (host Web.config)." },
				{ "confirm", "Required. Repeat the company name exactly." },
				{ "suite", "Optional. One suite name from GET tests; all suites run when blank." },
				{ "customer", "Optional. Blank = step 1 picks the first base-currency customer account not on hold. Supplied = validated, never replaced." },
				{ "supplier", "Optional. Blank = the first stock item's preferred supplier, else the first base-currency supplier not on hold." },
				{ "item", "Optional. Blank = a plain (non-traceable) stock item held in the warehouse with free stock and a bin, most stock first." },
				{ "item2", "Optional. Blank = the next such item; when none exists the two-line documents use one line." },
				{ "warehouse", "Optional. Blank = the sales-trading, non direct-delivery warehouse holding the supplied item with free stock, or (no item supplied) the one with the most confirmed stock. A supplied item must be held in a supplied warehouse." },
				{ "warehouse2", "Optional. Blank = the next warehouse (stock transfer target); the transfer step is skipped when the company has only one." },
				{ "bank", "Optional. Blank = the first base-currency bank account (reference)." },
				{ "taxCode", "Optional. Blank = the customer's default tax code, else the company's first non-zero-rated code." },
				{ "nominal", "Optional. Blank = the customer's default nominal account (with costCentre and department), else the first active profit-and-loss posting account." },
				{ "costCentre", "Optional. Cost centre of nominal; blank = the customer's default (or that of the discovered nominal)." },
				{ "department", "Optional. Department of nominal; blank = the customer's default (or that of the discovered nominal)." },
				{ "writeOffCategory", "Optional. Blank = the first write-off category." },
			};

		public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) {
			if (apiDescription.ActionDescriptor.ControllerDescriptor.ControllerType != typeof(pluginsController)) {
				return;
			}

			// Only the endpoints under /tests get this note.
			var path = apiDescription.RelativePath ?? "";

			// This is a substring match anywhere in the relative path, so both ".../tests/{runId}"
			// and ".../testsuites" qualify.
			if (path.IndexOf("/tests", System.StringComparison.OrdinalIgnoreCase) < 0) {
				return;
			}

			// This filter runs after the authorisation note, so a POST summary can read "TEST
			// COMPANIES ONLY - ... (no token required on this installation)".
			if (apiDescription.HttpMethod == System.Net.Http.HttpMethod.Post) {
				operation.summary = "TEST COMPANIES ONLY - " + (operation.summary ?? "run the end-to-end test suites");
				operation.description =
					"WARNING: the suites CREATE AND POST REAL sales/purchase orders, despatches, receipts, invoices, credit notes, stock movements and ledger transactions in the named company. Nothing is rolled back. Run this against a TEST company only. The company must be listed in Plugins:TestCompanies in the host Web.config and repeated in confirm=. \n\n" + DatasetNote + (string.IsNullOrEmpty(operation.description) ? "" : "\n\n" + operation.description);

				if (operation.parameters != null) {
					foreach (var p in operation.parameters) {
						// A matching parameter's description is replaced outright; parameters
						// without an entry keep theirs.
						if ((p.name != null) && ParameterHelp.ContainsKey(p.name)) {
							p.description = ParameterHelp[p.name];
						}
					}
				}
			}
			else {
				// When the summary is null, concatenation treats it as empty and the summary
				// becomes just "(test suite) ".
				operation.summary = "(test suite) " + operation.summary;
			}
		}
	}

	public class SwaggerConfig {
		private static string GetXmlCommentsPath() {
			return System.AppDomain.CurrentDomain.BaseDirectory + @"\bin\Draroro.Sage200.WebAPI.XML";
		}

		public static void Register() {
			var thisAssembly = typeof(SwaggerConfig).Assembly;

			GlobalConfiguration.Configuration
				.EnableSwagger(c =>
				{
					// The version name matches the "v1/" prefix of the default API route.
					c.SingleApiVersion("v1", "Draroro.Sage200.WebAPI");
					// The "Token" scheme tells the UI to send the entered value in the
					// Authorization header, matching the UI's API-key setting below.
					c.ApiKey("Token")
						.Description("Token Authentication")
						.Name("Authorization")
						.In("header");

					// Full type names keep schema ids unique when types in different
					// namespaces share a short name.
					c.UseFullTypeNameInSchemaIds();

					// Operation filters are applied in this order. Because the fixed plugins key
					// header comes first, an attribute header with the same name on that
					// controller is skipped.
					c.DocumentFilter<AuthTokenOperation>();
					c.OperationFilter<PluginsKeyHeaderParameter>();
					c.OperationFilter<PluginHeaderParameters>();
					c.OperationFilter<AuthorizationNoteOperationFilter>();
					c.OperationFilter<TestSuiteWarningFilter>();
				})
				.EnableSwaggerUi(c =>
				{
					c.EnableApiKeySupport("Authorization", "header");
				});
		}
	}
}
