using System;
using System.ServiceModel.Web;

namespace Weltezo.WebAPI
{
    public class WebLinkHelper
    {
        private readonly string baseUrl;

        public WebLinkHelper()
        {
            // Null outside a WCF request, such as on a background thread. Mono gives the base
            // address with a trailing slash; the links add their own.
            baseUrl = WebOperationContext.Current?.IncomingRequest?.UriTemplateMatch.BaseUri?.ToString().TrimEnd('/');
        }

        public Uri CreateLink(string path)
        {
            if (baseUrl == null) return null;
            return new Uri($"{baseUrl}/{path}");
        }

        public Uri CreateLinkFromTitanId(string area, int titanId)
        {
            // With no base address, or for an id below 1, null is returned.
            if (baseUrl == null || titanId < 1) return null;
            return new Uri(baseUrl + $"/{area}/{titanId}");
        }
    }
}
