using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    /// <summary>
    /// The URL reading the presentation layers share. A request path reads
    /// /titan/{area}/[{layer}/]{Namespace}/{Name}, and names the script or property Namespace.Name;
    /// arguments come from the query and from a form-encoded body. Values go out and come in as JSON.
    /// </summary>
    public abstract class WebProcessor : IPresentationLayer
    {
        protected WebProcessor(IScriptExecutor executor)
        {
            Executor = executor;
        }

        protected IScriptExecutor Executor { get; private set; }

        public abstract bool TryParseUrlToWebAction(Uri url, out IWebAPIAction action);

        public virtual bool TryParseUrlToWebAction(Uri url, Stream body, out IWebAPIAction action)
        {
            return TryParseUrlToWebAction(url, out action);
        }

        public bool GetPropertyFromURL(Uri url, out string path, out ActionParameter param)
        {
            path = GetScriptFunction(url);
            return Executor.TryGetProperty(path, out param);
        }

        public void SetWebResponse(Stream stream, ActionParameter param, out string contentType)
        {
            contentType = "application/json";
            if (param.Value == null)
            {
                var bytes = Encoding.UTF8.GetBytes("null");
                stream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                new DataContractJsonSerializer(param.Value.GetType()).WriteObject(stream, param.Value);
            }
        }

        public object GetMessageBodyContent(Type type, Stream body)
        {
            return new DataContractJsonSerializer(type).ReadObject(body);
        }

        /// <summary>
        /// The path after the area, less the layer number, joined with dots: ".../script/2/Playbacks/Fire" gives "Playbacks.Fire".
        /// </summary>
        protected string GetScriptFunction(Uri url)
        {
            var names = url.Segments.Skip(3).Select(segment => Uri.UnescapeDataString(segment.Trim('/'))).ToList();
            if (names.Count > 0 && int.TryParse(names[0], out _))
            {
                names.RemoveAt(0);
            }

            return string.Join(".", names);
        }

        /// <summary>
        /// The query arguments in their order; a name may come more than once.
        /// </summary>
        protected List<KeyValuePair<string, string>> GetQueryArgs(Uri url)
        {
            return ParseArguments(url.Query.TrimStart('?'));
        }

        protected IEnumerable<KeyValuePair<string, string>> GetParametersFromBody(Stream body)
        {
            if (body == null)
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }

            using (var reader = new StreamReader(body))
            {
                return ParseArguments(reader.ReadToEnd());
            }
        }

        private static List<KeyValuePair<string, string>> ParseArguments(string text)
        {
            return text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Select(parts => new KeyValuePair<string, string>(Unescape(parts[0]), parts.Length > 1 ? Unescape(parts[1]) : string.Empty))
                .ToList();
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
