/*
 * Describes the routes of the WCF REST service, each bound by its UriTemplate and HTTP method.
 * Routes that return models are serialized as JSON, while the script and property routes use raw
 * streams. The script and property templates end in a wildcard, so the rest of the path, the query
 * and the body are left for the service to read from the request. Graphics are created by POST,
 * replaced by PUT and read with an optional size.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Weltezo.Acw.Titan.Handles;
using Weltezo.WebAPI.Models;

namespace Weltezo.WebAPI
{
    /// <summary>
    /// The REST contract WebAPIRestService serves under http://localhost:{webapi.port}/titan.
    /// Scripts and properties take an optional layer number after the area (script/2/...).
    /// </summary>
    [ServiceContract]
    public interface IWebAPIRoot
    {
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void Options();

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        RootInformation Root();

        [OperationContract]
        [WebGet(UriTemplate = "script/*")]
        Stream Script();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "script/*")]
        Stream PostScript(Stream content);

        [OperationContract]
        [WebGet(UriTemplate = "property/*")]
        Stream Get();

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "property/*")]
        void Set(Stream valueAsStream);

        [OperationContract]
        [WebGet(UriTemplate = "handles?verbose={verbose}", ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AcwHandleExtended> Handles(bool verbose);

        [OperationContract]
        [WebGet(UriTemplate = "handles/{groupName}?verbose={verbose}", ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AcwHandleExtended> HandlesInGroup(string groupName, bool verbose);

        [OperationContract]
        [WebGet(UriTemplate = "handles/{groupName}/{pageIndex}?verbose={verbose}", ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AcwHandleExtended> HandlesInGroupOnPage(string groupName, string pageIndex, bool verbose);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "graphic", ResponseFormat = WebMessageFormat.Json)]
        int CreateGraphic(Stream image);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "graphic/{graphicId}")]
        void SetGraphic(string graphicId, Stream image);

        [OperationContract]
        [WebGet(UriTemplate = "graphic/{graphicId}?width={width}&height={height}")]
        Stream GetGraphic(string graphicId, int width, int height);

        [OperationContract]
        [WebGet(UriTemplate = "fixture/{fixtureId}", ResponseFormat = WebMessageFormat.Json)]
        AcwFixtureInformationExtended GetFixture(string fixtureId);

        [OperationContract]
        [WebGet(UriTemplate = "playback/{playbackId}", ResponseFormat = WebMessageFormat.Json)]
        AcwPlaybackInformationExtended GetPlayback(string playbackId);

        [OperationContract]
        [WebGet(UriTemplate = "playback/{playbackId}/cue/{cueId}", ResponseFormat = WebMessageFormat.Json)]
        AcwCueInformationExtended GetCue(string playbackId, string cueId);
    }
}
