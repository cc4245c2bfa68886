// Stands in for classic Swashbuckle's Swashbuckle.Swagger namespace: the Swagger 2.0 document model,
// the schema registry and the filter interfaces that SwaggerConfig implements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Description;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
	public interface IDocumentFilter
	{
		void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
	}

	public interface IOperationFilter
	{
		void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
	}

	public class SwaggerDocument
	{
		public readonly string swagger = "2.0";
		public Info info;
		public string host;
		public string basePath;
		public IList<string> schemes;
		public IDictionary<string, PathItem> paths;
		public IDictionary<string, Schema> definitions;
		public IDictionary<string, SecurityScheme> securityDefinitions;
	}

	public class Info
	{
		public string version;
		public string title;
	}

	public class PathItem
	{
		public Operation get;
		public Operation put;
		public Operation post;
		public Operation delete;
		public Operation options;
		public Operation head;
		public Operation patch;
	}

	public class Operation
	{
		public IList<string> tags;
		public string summary;
		public string description;
		public string operationId;
		public IList<string> consumes;
		public IList<string> produces;
		public IList<Parameter> parameters;
		public IDictionary<string, Response> responses;
		public bool? deprecated;
	}

	public class Parameter
	{
		[JsonProperty("$ref")]
		public string @ref;
		public string name;
		public string @in;
		public string description;
		public bool? required;
		public Schema schema;
		public string type;
		public string format;
		public PartialSchema items;
		public object @default;
		public IList<object> @enum;
	}

	public class PartialSchema
	{
		public string type;
		public string format;
		public PartialSchema items;
	}

	public class Schema
	{
		[JsonProperty("$ref")]
		public string @ref;
		public string type;
		public string format;
		public string description;
		public IList<string> required;
		public Schema items;
		public IDictionary<string, Schema> properties;
		public Schema additionalProperties;
		public IList<object> @enum;
	}

	public class Response
	{
		public string description;
		public Schema schema;
	}

	public class SecurityScheme
	{
		public string type;
		public string description;
		public string name;
		public string @in;
	}

	/// <summary>Builds the schema of a CLR type; complex types go into the definitions, once each.</summary>
	public class SchemaRegistry
	{
		private readonly bool _fullTypeNames;

		public SchemaRegistry(bool fullTypeNames)
		{
			_fullTypeNames = fullTypeNames;
			Definitions = new SortedDictionary<string, Schema>(StringComparer.Ordinal);
		}

		public IDictionary<string, Schema> Definitions { get; private set; }

		public Schema GetOrRegister(Type type)
		{
			var primitive = Primitive(type);
			if (primitive != null)
				return primitive;

			var dictionary = type.GetInterfaces().Concat(new[] { type })
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			if (dictionary != null)
				return new Schema { type = "object", additionalProperties = GetOrRegister(dictionary.GetGenericArguments()[1]) };

			var element = ElementType(type);
			if (element != null)
				return new Schema { type = "array", items = GetOrRegister(element) };

			if (type == typeof(object))
				return new Schema { type = "object" };

			// Generic types keep their reflection name here, so Wrapper<Foo> gets the id
			// Wrapper`1, whereas Swashbuckle builds the schema id from the type arguments as well.
			string id = _fullTypeNames ? type.FullName ?? type.Name : type.Name;
			// A second type with an id already taken silently reuses the first type's definition
			// in this stub, whereas Swashbuckle throws on conflicting schema ids.
			if (!Definitions.ContainsKey(id))
			{
				var schema = new Schema { type = "object", properties = new SortedDictionary<string, Schema>(StringComparer.Ordinal) };
				Definitions[id] = schema;
				foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
				{
					var json = property.GetCustomAttribute<JsonPropertyAttribute>();
					if (property.GetCustomAttribute<JsonIgnoreAttribute>() != null) continue;
					schema.properties[json?.PropertyName ?? property.Name] = GetOrRegister(property.PropertyType);
				}
			}
			return new Schema { @ref = "#/definitions/" + id };
		}

		private static Type ElementType(Type type)
		{
			if (type.IsArray) return type.GetElementType();
			if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type)) return null;
			var enumerable = type.GetInterfaces().Concat(new[] { type })
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			return enumerable == null ? typeof(object) : enumerable.GetGenericArguments()[0];
		}

		internal static Schema Primitive(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			// Enums always come out here as strings listing their names. Swashbuckle by default
			// describes them as int32 integers listing their values, and gives names only when
			// told to describe all enums as strings.
			if (type.IsEnum) return new Schema { type = "string", @enum = Enum.GetNames(type).Cast<object>().ToList() };
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return new Schema { type = "boolean" };
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32: return new Schema { type = "integer", format = "int32" };
				case TypeCode.Int64:
				case TypeCode.UInt64: return new Schema { type = "integer", format = "int64" };
				case TypeCode.Single: return new Schema { type = "number", format = "float" };
				case TypeCode.Double: return new Schema { type = "number", format = "double" };
				case TypeCode.Decimal: return new Schema { type = "number", format = "double" };
				case TypeCode.DateTime: return new Schema { type = "string", format = "date-time" };
				case TypeCode.String:
				case TypeCode.Char: return new Schema { type = "string" };
			}
			if (type == typeof(Guid)) return new Schema { type = "string", format = "uuid" };
			if (type == typeof(byte[])) return new Schema { type = "string", format = "byte" };
			if (type == typeof(TimeSpan) || type == typeof(DateTimeOffset)) return new Schema { type = "string" };
			return null;
		}
	}
}
