// Stand-in for Swashbuckle.Core's Swagger 2.0 document generator, which the registry does not
// serve, with only what the "swagger/docs/{apiVersion}" route needs. It works on Web API's own
// ApiExplorer (the routes, verbs, parameters and return types Web API finds) and on the JSON
// formatter's Newtonsoft.Json contract resolver for the shapes of the models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Application
{
    internal sealed class SwaggerGenerator
    {
        private static readonly Dictionary<Type, (string Type, string Format)> Primitives = new Dictionary<Type, (string, string)>
        {
            [typeof(string)] = ("string", null), [typeof(char)] = ("string", null),
            [typeof(Guid)] = ("string", "uuid"), [typeof(Uri)] = ("string", null),
            [typeof(TimeSpan)] = ("string", null), [typeof(byte[])] = ("string", "byte"),
            [typeof(DateTime)] = ("string", "date-time"), [typeof(DateTimeOffset)] = ("string", "date-time"),
            [typeof(bool)] = ("boolean", null),
            [typeof(byte)] = ("integer", "int32"), [typeof(sbyte)] = ("integer", "int32"),
            [typeof(short)] = ("integer", "int32"), [typeof(ushort)] = ("integer", "int32"),
            [typeof(int)] = ("integer", "int32"), [typeof(uint)] = ("integer", "int64"),
            [typeof(long)] = ("integer", "int64"), [typeof(ulong)] = ("integer", "int64"),
            [typeof(float)] = ("number", "float"), [typeof(double)] = ("number", "double"),
            [typeof(decimal)] = ("number", "double"),
        };

        private readonly HttpConfiguration config;
        private readonly IContractResolver resolver;
        private readonly JObject definitions = new JObject();
        private readonly HashSet<string> operationIds = new HashSet<string>();

        public SwaggerGenerator(HttpConfiguration config)
        {
            this.config = config;
            resolver = config.Formatters.JsonFormatter?.SerializerSettings.ContractResolver ?? new DefaultContractResolver();
        }

        public JObject Generate(SwaggerDocsConfig docs, HttpRequestMessage request)
        {
            var paths = new JObject();
            foreach (ApiDescription api in config.Services.GetApiExplorer().ApiDescriptions
                         .OrderBy(a => a.RelativePath, StringComparer.OrdinalIgnoreCase)
                         .ThenBy(a => a.HttpMethod.Method))
            {
                string path = "/" + api.RelativePath.Split('?')[0].TrimEnd('/');
                var pathItem = (JObject)(paths[path] ?? (paths[path] = new JObject()));
                string verb = api.HttpMethod.Method.ToLowerInvariant();
                // Unlike Swashbuckle, which by default refuses two actions with the same path and
                // method unless a conflict resolver is configured, this stub keeps whichever comes
                // first in path-then-method order and leaves the others out of the document.
                if (pathItem[verb] == null) // two actions on one route and verb: the first is described
                    pathItem[verb] = Operation(api, path);
            }
            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = docs.Version, ["title"] = docs.Title },
                ["host"] = request.RequestUri.Authority,
                ["basePath"] = request.GetRequestContext()?.VirtualPathRoot ?? "/",
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths,
                ["definitions"] = definitions,
            };
        }

        private JObject Operation(ApiDescription api, string path)
        {
            var action = api.ActionDescriptor;
            string controller = action.ControllerDescriptor.ControllerName;

            var parameters = new JArray();
            foreach (ApiParameterDescription p in api.ParameterDescriptions)
            {
                Type type = p.ParameterDescriptor?.ParameterType ?? typeof(string);
                bool optional = p.ParameterDescriptor?.IsOptional ?? false;
                if (p.Source == ApiParameterSource.FromBody)
                    parameters.Add(new JObject { ["name"] = p.Name, ["in"] = "body", ["required"] = !optional, ["schema"] = Schema(type) });
                else if (path.Contains("{" + p.Name + "}"))
                    parameters.Add(Simple(p.Name, "path", true, type));
                else
                    parameters.Add(Simple(p.Name, "query", !optional, type));
            }

            var responses = new JObject();
            Type returned = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
            if (returned == null || returned == typeof(void))
                responses["204"] = new JObject { ["description"] = "No Content" };
            else if (typeof(HttpResponseMessage).IsAssignableFrom(returned) || typeof(IHttpActionResult).IsAssignableFrom(returned))
                responses["200"] = new JObject { ["description"] = "OK" };
            else
                responses["200"] = new JObject { ["description"] = "OK", ["schema"] = Schema(returned) };

            string operationId = controller + "_" + action.ActionName;
            for (int n = 2; !operationIds.Add(operationId); n++)
                operationId = controller + "_" + action.ActionName + n;

            var operation = new JObject
            {
                ["tags"] = new JArray(controller),
                ["operationId"] = operationId,
                ["consumes"] = MediaTypes(api.SupportedRequestBodyFormatters),
                ["produces"] = MediaTypes(api.SupportedResponseFormatters),
                ["parameters"] = parameters,
                ["responses"] = responses,
            };
            if (!string.IsNullOrEmpty(api.Documentation))
                operation["summary"] = api.Documentation;
            return operation;
        }

        private static JArray MediaTypes(IEnumerable<System.Net.Http.Formatting.MediaTypeFormatter> formatters) =>
            new JArray(formatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct());

        private JObject Simple(string name, string location, bool required, Type type)
        {
            var parameter = new JObject { ["name"] = name, ["in"] = location, ["required"] = required };
            JObject schema = Schema(type);
            if (schema["$ref"] != null) schema = new JObject { ["type"] = "string" };
            foreach (JProperty property in schema.Properties())
                parameter[property.Name] = property.Value;
            return parameter;
        }

        private JObject Schema(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (Primitives.TryGetValue(type, out var primitive))
            {
                var schema = new JObject { ["type"] = primitive.Type };
                if (primitive.Format != null) schema["format"] = primitive.Format;
                return schema;
            }
            if (type.IsEnum) // Web API's JSON formatter writes enums as numbers
                return new JObject
                {
                    ["type"] = "integer", ["format"] = "int32",
                    ["enum"] = new JArray(Enum.GetValues(type).Cast<object>().Select(Convert.ToInt64)),
                };
            switch (resolver.ResolveContract(type))
            {
                case JsonArrayContract array:
                    return new JObject { ["type"] = "array", ["items"] = Schema(array.CollectionItemType ?? typeof(object)) };
                case JsonDictionaryContract dictionary:
                    return new JObject { ["type"] = "object", ["additionalProperties"] = Schema(dictionary.DictionaryValueType ?? typeof(object)) };
                case JsonObjectContract model when type != typeof(object):
                    string id = SchemaId(type);
                    if (definitions[id] == null)
                    {
                        var properties = new JObject();
                        // Added before its properties are described, so a model that refers to itself ends.
                        definitions[id] = new JObject { ["type"] = "object", ["properties"] = properties };
                        foreach (JsonProperty property in model.Properties.Where(p => !p.Ignored && p.Readable))
                            properties[property.PropertyName] = Schema(property.PropertyType);
                    }
                    return new JObject { ["$ref"] = "#/definitions/" + id };
                default:
                    return new JObject { ["type"] = "object" };
            }
        }

        private static string SchemaId(Type type) => type.IsGenericType
            ? type.Name.Split('`')[0] + "[" + string.Join(",", type.GetGenericArguments().Select(SchemaId)) + "]"
            : type.Name;
    }
}
