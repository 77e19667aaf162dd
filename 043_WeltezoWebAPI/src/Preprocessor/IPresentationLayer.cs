using System;
using System.IO;
using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    /// <summary>
    /// Reads a request URL (and body) into a script call or a property, and writes the answer.
    /// WebAPIRestService picks one layer per request from the version number in the URL.
    /// </summary>
    public interface IPresentationLayer
    {
        bool TryParseUrlToWebAction(Uri url, Stream body, out IWebAPIAction action);

        bool GetPropertyFromURL(Uri url, out string path, out ActionParameter param);

        void SetWebResponse(Stream stream, ActionParameter param, out string contentType);

        object GetMessageBodyContent(Type type, Stream body);
    }
}
