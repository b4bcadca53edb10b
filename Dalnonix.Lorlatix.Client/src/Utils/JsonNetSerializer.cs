using System;
using RestSharp.Serialization;
using Newtonsoft.Json;
using RestSharp.Deserializers;
using RestSharp;
using RestSharp.Serializers;

namespace Dalnonix.Lorlatix.Client.Utils
{
    /// <summary>
    /// Default JsonSerializer based on the JSON.Net library.
    /// Use this by default on all new API clients instead of <see cref="RestSharp.Serializers.JsonSerializer" />
    /// Unless you have a very specific requirement. 
    /// </summary>
    internal class JsonNetSerializer : IRestSerializer 
    {


        public string Serialize(object obj)
        {
            // Serializes with Json.NET's default settings, so property names keep their C# casing
            // and nulls are written out; any casing or null-skipping must come from attributes on
            // the models.
            return JsonConvert.SerializeObject(obj);
        }

        [Obsolete]
        public string Serialize(Parameter parameter)
        {
            return Serialize(parameter.Value);
        }

        public T Deserialize<T>(IRestResponse response)
        {
            // A null or empty body gives default(T) instead of throwing.
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        /// <summary>
        /// The "*+json" entry is a wildcard pattern for structured suffixes such as problem+json,
        /// not a literal type.
        /// </summary>
        public string[] SupportedContentTypes { get; } =
        {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        public string ContentType { get; set; } = "application/json";

        public DataFormat DataFormat => DataFormat.Json;
    }
}
