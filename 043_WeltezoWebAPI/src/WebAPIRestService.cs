using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.WebAPI.Models;
using Weltezo.WebAPI.Preprocessor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Net;
using static Weltezo.Titan.Controllers.TitanEngineController;
using System.Threading;
using Weltezo.Acw.Graphics;
using System.Xml.Linq;

namespace Weltezo.WebAPI
{
    /// <summary>
    /// InstanceContextMode.Single is needed because Open passes this object to WebServiceHost as
    /// the one service instance; all requests therefore share the state, the controllers and the
    /// presentation layers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IgnoreExtensionDataObject = true)]
    public class WebAPIRestService : Controller, IWebAPIRoot
    {
        /// <summary>
        /// Raised from StartPanel when a request arrives while the state is still NotReady.
        /// </summary>
        public event EventHandler ApiConnected;

        MenuManager menu;
        HandleController handles;
        IconController icons;
        PlaybackController playbacks;
        FixtureController fixtures;

        /// <summary>
        /// Starts as NotReady, the enum's zero value, until UpdateAPIPanelState or
        /// FlagIncorrectVersion sets it; the request methods read it before doing any work.
        /// </summary>
        APIPanelState state;

        /// <summary>
        /// Index 0 is PresentationProcessor and index 1 PresentationProcessorTwo;
        /// GetPresentationLayerToRun picks between them by the number in the URL.
        /// </summary>
        private List<IPresentationLayer> PresentationLayers;


        public WebAPIRestService(MenuManager menu)
        {
            this.menu = menu;
            RefreshProperties();
        }

        private void InitalizePresentationLayer()
        {
            PresentationLayers = new List<IPresentationLayer>()
            {
                new PresentationProcessor(menu),
                new PresentationProcessorTwo(menu.Executor)
            };
        }

        /// <summary>
        /// Reads Uri.Segments[3], the fourth entry counting the leading slash, as a one-based layer
        /// number. Example: for a segment 2/ the text 2 parses and the index becomes 1, the second
        /// layer; a segment that is not a number leaves TryParse's 0 and picks the first layer.
        /// </summary>
        private int GetPresentationLayerToRun(Uri url)
        {
            int presentationLayerIndex = 0;

            var urlArgumentSection = url.Segments[3].Split('/').First();
            if (Int32.TryParse(urlArgumentSection, out presentationLayerIndex))
            {
                presentationLayerIndex--;
            }

            return presentationLayerIndex;
        }


        #region Initialize

        public override void RegisterInterfaces()
        {
            // Turn the Web API panel off if we are not up and running
            ActionParameter startStateParam = Provider.GetProperty("Titan.StartState");
            // The value is cast straight to StartupStates; the handler added next keeps the state
            // in step with later changes of the same property.
            UpdateAPIPanelState((StartupStates)startStateParam.Value);
            startStateParam.ValueChanged += OnStartStateChanged;
        }

        public override string XmlNodeName
        {
            get { return "WebAPI"; }
        }

        #endregion

        #region State

        private void OnStartStateChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            UpdateAPIPanelState((StartupStates)args.NewValue);
        }

        private void StartPanel()
        {
            // Only NotReady raises ApiConnected; unless a handler changes the state meanwhile, the
            // switch below then finds NotReady and throws 503, as it does for Disabled.
            if (this.state == APIPanelState.NotReady)
            {
                this.ApiConnected(this, EventArgs.Empty);
            }

            // Callers come here only when the state is not Ready, so this either throws or returns
            // after a handler made it Ready: 409 for a version mismatch, 503 otherwise.
            switch (state)
            {
                case APIPanelState.Ready:
                    break;
                case APIPanelState.VersionMismatch:
                    throw new WebFaultException<string>("WebAPI version is not compatible with Titan.", HttpStatusCode.Conflict);
                default:
                    throw new WebFaultException<string>("Titan is unavailable.", HttpStatusCode.ServiceUnavailable);
            }
        }

        #endregion

        #region Initialisation

        public void RegisterAndInitaliseControllers(HandleController handle, 
                                                    IconController icons, 
                                                    PlaybackController playbacks, 
                                                    FixtureController fixtures)
        {
            this.Handle = handle;
            this.icons = icons;
            this.playbacks = playbacks;
            this.fixtures = fixtures;

            // Order matters: the layers must exist before requests index them, and
            // RegisterInterfaces sets the state that lets requests through.
            InitalizePresentationLayer();
            RegisterInterfaces();
        }

        /// <summary>
        /// Update the state of the API panel if needed. Like enabling and disabling the panel.
        /// </summary>
        public bool UpdateAPIPanelState(StartupStates startState)
        {
            // On while the engine runs the show here (licensed, offline or debug); off in backup,
            // while waiting or loading, and on licence errors.
            if (startState == StartupStates.OfflineMode
                || startState == StartupStates.DongleActive
                || startState == StartupStates.DongleTitanOneActive
                || startState == StartupStates.DongleTitanTwoActive
                || startState == StartupStates.DebugMode)
            {
                // Turn web services on...
                state = APIPanelState.Ready;
                // Any listed state replaces a VersionMismatch set by FlagIncorrectVersion, and so
                // does the Disabled branch below, so the mismatch lasts only until the next
                // start-state change.
                return true;
            }
            else
            {
                // Turn web services off...
                state = APIPanelState.Disabled;
            }

            return false;
        }

        internal void FlagIncorrectVersion()
        {
            // While this state holds, every request that checks the state fails with 409.
            state = APIPanelState.VersionMismatch;
        }

        #endregion

        #region Variables

        public HandleController Handle
        {
            get { return handles; }
            set
            {
                if (handles != value)
                {
                    handles = value;
                }
            }
        }

        #endregion

        public static bool Enabled
        {
            get
            {
                // TryParse leaves false when the setting is missing or not true/false text, so the
                // API stays off unless the setting says true, in any letter case.
                bool.TryParse(ConfigurationManager.AppSettings["webapi.enabled"], out var enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Defaults to 4430 when the setting is absent; a setting that is not a whole number makes
        /// int.Parse throw.
        /// </summary>
        public static int Port => int.Parse(ConfigurationManager.AppSettings["webapi.port"] ?? "4430");

        #region Service Page

        public void Open()
        {
            // Closing first lets Open be called again: an old host is shut before a new one is
            // made, and when the API is disabled the call only leaves it closed.
            Close();

            if (Enabled)
            {
                var serviceUri = new Uri(string.Format("http://localhost:{0}/titan", Port));

                host = new WebServiceHost(this, serviceUri);
                host.Open();
            }
        }

        public void Close()
        {
            // Null means no host is open, so Close can be called any number of times.
            if (host != null)
            {
                host.Close();
                host = null;
            }
        }

        /// <summary>
        /// Options just returns cross domain header settings.
        /// </summary>
        public void Options()
        {
            ApplyHeader();
        }

        #endregion

        protected WebServiceHost host;

        protected void ApplyHeader()
        {
            // A current context exists only while a WCF request is handled; outside one this does
            // nothing.
            if (WebOperationContext.Current != null)
            {
                // Allows any origin and the listed methods and headers, so browser pages from
                // other hosts can call the API.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");

                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "POST,GET,PUT,DELETE,OPTIONS");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "X-Requested-With,Content-Type");
            }
        }

        public RootInformation Root()
        {
            var helper = new WebLinkHelper();
            var info = new RootInformation
            {
                Handles = helper.CreateLink("handles"),
            };

            return info;
        }

        /// <summary>
        /// A GET of the script takes the same path as a POST with no body.
        /// </summary>
        public Stream Script()
        {
            return PostScript(null);
        }

        public Stream PostScript(Stream content)
        {
            try
            {
                // StartPanel throws unless the state is or becomes Ready, so nothing after this
                // runs on a disabled panel.
                if (this.state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                if (WebOperationContext.Current != null)
                {
                    Trace.WriteLine(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.OriginalString);
                    var stringPath = string.Empty;
                    // The layer picked from the URL both parses the request and writes the
                    // response, so the two use the same format.
                    var presentationLayer = this.PresentationLayers[this.GetPresentationLayerToRun(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri)];

                    if (presentationLayer.TryParseUrlToWebAction(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, content, out var action))
                    {
                        var param = action.Run();

                        MemoryStream stream = new MemoryStream();
                        // The layer writes the result and chooses the content type; the stream is
                        // rewound so WCF reads it from the start.
                        presentationLayer.SetWebResponse(stream, param, out var contentType);
                        WebOperationContext.Current.OutgoingResponse.ContentType = contentType;
                        stream.Seek(0, SeekOrigin.Begin);

                        return stream;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing the converted fault sends its status code and text to the client; the
                // finally block still calls ApplyHeader.
                throw HandleException(ex);
            }
            finally
            {
                ApplyHeader();
            }

            // Reached when there is no request context or the layer could not parse the URL,
            // giving an empty reply.
            return null;
        }

        public Stream Get()
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                if (WebOperationContext.Current == null)
                {
                    return null;
                }

                Trace.WriteLine(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.OriginalString);

                var presentationLayer = this.PresentationLayers[this.GetPresentationLayerToRun(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri)];

                string path = string.Empty;
                // path is filled even on failure so the 400 message can name the missing property.
                if (!presentationLayer.GetPropertyFromURL(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, out path, out ActionParameter param))
                {
                    throw new WebFaultException<string>(String.Format("The property '{0}' does not exist.", path), HttpStatusCode.BadRequest);
                }

                MemoryStream stream = new MemoryStream();
                presentationLayer.SetWebResponse(stream, param, out var contentType);
                WebOperationContext.Current.OutgoingResponse.ContentType = contentType;
                stream.Seek(0, SeekOrigin.Begin);

                return stream;
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
            finally
            {
                ApplyHeader();
            }
        }

        public void Set(Stream valueAsStream)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                if (WebOperationContext.Current == null)
                {
                    return;
                }

                var presentationLayer = this.PresentationLayers[this.GetPresentationLayerToRun(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri)];

                var path = string.Empty;
                if (!presentationLayer.GetPropertyFromURL(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, out path, out ActionParameter param))
                {
                    throw new WebFaultException<string>(string.Format("The property '{0}' does not exist.", path), HttpStatusCode.BadRequest);
                }

                // The layer reads the body as the property's own value type before it is assigned
                // to the parameter found from the URL.
                param.Value = presentationLayer.GetMessageBodyContent(param.GetValueType(), valueAsStream);
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
            finally
            {
                ApplyHeader();
            }
        }

        #region Handles

        public IEnumerable<AcwHandleExtended> Handles(bool verbose = false)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                var list = new List<AcwHandleExtended>();
                // Workspace handles are left out; every other handle is converted, with verbose
                // passed on.
                foreach (var item in handles.GetAllHandles(false))
                {
                    if (!(item is WorkspaceHandle))
                    {
                        list.Add(AcwHandleExtended.FromAcwHandle(item, verbose));
                    }
                }
                
                // Here the headers are added only on success, unlike Script, Get and Set, which
                // add them in finally.
                ApplyHeader();

                return list;
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        public IEnumerable<AcwHandleExtended> HandlesInGroup(string groupName, bool verbose = false)
        {
            // This check sits outside a try block, so a fault from it reaches the client without
            // HandleException's logging; HandlesInGroupOnPage checks again.
            if (this.state != APIPanelState.Ready)
            {
                StartPanel();
            }

            // A null page index makes the callee keep handles on every page.
            return HandlesInGroupOnPage(groupName, null, verbose);
        }

        public IEnumerable<AcwHandleExtended> HandlesInGroupOnPage(string groupName, string pageIndex, bool verbose = false)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                // A non-numeric page index becomes -1, so only a page label can match it.
                if (!Int32.TryParse(pageIndex, out var pageIndexAsInt))
                {
                    pageIndexAsInt = -1;
                }

                var list = new List<AcwHandleExtended>();
                var handleGroup = handles.Group(groupName);
                foreach (var item in handleGroup.AllHandles())
                {
                    if (!(item is WorkspaceHandle))
                    {
                        // A handle matches by page number or by page label. Example: 2 keeps
                        // handles on page index 2 and those whose label is 2; a label like A
                        // matches by name only.
                        if (string.IsNullOrEmpty(pageIndex) || handleGroup.GetHandlePageIndex(item) == pageIndexAsInt || handleGroup.GetPageName(item, HandleGroup.PageNameFormat.IndexLabelOnly) == pageIndex)
                        {
                            list.Add(AcwHandleExtended.FromAcwHandle(item, verbose));
                        }
                    }
                }

                ApplyHeader();

                return list;
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        private WebFaultException<string> HandleException(Exception ex)
        {
            // Faults already built by this class are logged as warnings with their detail and
            // returned unchanged, keeping their status code.
            if (ex is WebFaultException<string> typedException)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(new ApplicationException(typedException.Detail, typedException), TraceEventType.Warning);
            }
            else
            {
                // Any other exception is logged as an error and becomes a 500 whose text carries
                // the exception message.
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Error);

                typedException = new WebFaultException<string>(String.Format("Error: {0}", ex.Message), HttpStatusCode.InternalServerError);
            }

            return typedException;
        }

        public int CreateGraphic(Stream image)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                AcwScribbleIcon icon = new AcwScribbleIcon();
                // The whole request body is copied into memory because the icon takes its data as
                // one byte array.
                using (var re = new MemoryStream())
                {
                    image.CopyTo(re);
                    icon.Data = re.ToArray();
                }

                // The id from CreateIconFromGraphic is returned to the client as the new graphic's
                // number.
                return icons.TitanIcons.CreateIconFromGraphic(icons.Session.CreateToken(), icon);
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        public void SetGraphic(string graphicId, Stream image)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                // Int32.Parse throws on a non-numeric id, which HandleException turns into a 500;
                // an id without WpfIconStateInfo leaves everything unchanged and returns normally.
                if (icons.GetIconInfo(Int32.Parse(graphicId)) is WpfIconStateInfo info)
                {
                    AcwScribbleIcon icon = new AcwScribbleIcon() { Id = new AcwGraphicId(graphicId) };
                    using (var re = new MemoryStream())
                    {
                        image.CopyTo(re);
                        icon.Data = re.ToArray();
                    }
                    icons.TitanIcons.SetIcon(icons.Session.CreateToken(), icon);
                }
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        public Stream GetGraphic(string graphicId, int width = 100, int height = 100)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                var info = icons.GetIconInfo(Int32.Parse(graphicId)) as WpfIconStateInfo;
                if (info != null)
                {
                    // Icon data may not be loaded yet: the method waits for the info's Updated
                    // event for at most 200 ms, then removes the handler and uses whatever data is
                    // there.
                    if (info.IconData == null)
                    {
                        var manualEvent = new ManualResetEvent(false);
                        EventHandler handler = (sender, e) =>
                        {
                            manualEvent.Set();
                        };

                        info.Updated += handler;
                        manualEvent.WaitOne(TimeSpan.FromMilliseconds(200));
                        info.Updated -= handler;
                    }


                    var icon = info.IconData;
                    // No data after the wait, or no icon info at all, gives a null stream.
                    if (icon != null)
                    {
                        WebOperationContext.Current.OutgoingResponse.ContentType = "image/png";
                        var stream = new MemoryStream();
                        // Rendered at the requested size, 100 by 100 when not given, and rewound
                        // so the reply starts at the first byte.
                        icon.RenderToPng(width, height, stream);
                        stream.Seek(0, SeekOrigin.Begin);

                        return stream;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        #endregion

        #region Fixtures

        public AcwFixtureInformationExtended GetFixture(string fixtureId)
        {
            
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                // When the handle's Info is null, null is passed on to the converter.
                return AcwFixtureInformationExtended.FromFixtureInformation(fixtures.GetFixtureHandle(Int32.Parse(fixtureId)).Info?.FixtureInfo);
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        #endregion

        #region Playback

        public AcwPlaybackInformationExtended GetPlayback(string playbackId)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                // As in GetFixture, a null Info passes null to the converter.
                return AcwPlaybackInformationExtended.FromPlaybackInformation(playbacks.GetPlaybackHandle(Int32.Parse(playbackId)).Info?.PlaybackInfo);
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

        public AcwCueInformationExtended GetCue(string playbackId, string cueId)
        {
            try
            {
                if (state != APIPanelState.Ready)
                {
                    StartPanel();
                }

                // The cue is looked up by cueId alone through the playback controller's cue
                // controller.
                return AcwCueInformationExtended.FromCueInformation(playbacks.CueController.GetCueInfo(int.Parse(cueId))?.Cue);
            }
            catch (Exception ex)
            {
                throw HandleException(ex);
            }
        }

#endregion

        /// <summary>
        /// NotReady is the zero value, so it is the state before any start state has been read.
        /// </summary>
        enum APIPanelState
        {
            NotReady = 0,
            Ready = 1,
            Disabled = 2,
            VersionMismatch = 3
        }


    }
}
