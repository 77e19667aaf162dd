using System;
using System.ServiceModel.Web;

namespace Weltezo.WebAPI
{
    public class WebLinkHelper
    {
        private readonly Uri baseUrl;

        public WebLinkHelper()
        {
            // Null outside a WCF request, such as on a background thread.
            baseUrl = WebOperationContext.Current?.IncomingRequest?.UriTemplateMatch.BaseUri;
        }

        public Uri CreateLink(string path)
        {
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
