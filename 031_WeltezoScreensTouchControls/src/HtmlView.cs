/*
 * Shows web content in an embedded Chromium browser and can serve local files from its own Kestrel
 * server on the loopback address. Layout properties arrive through OnPropertiesChanged, which runs
 * on the dispatcher thread and passes the credentials to the request handler. It then reads the
 * serving mode, content URL, root URL and query, and restarts the server through ShutdownWebHost
 * and then StartWebHost. StartWebHost writes the final address plus query into the view model's
 * HostedUrl, which is then handed to the request handler as its Url. The host field is shared
 * state: StartWebHost throws while it is set, so it must be cleared first.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using System.IO;
    using System.Windows;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.FileProviders;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.AspNetCore.StaticFiles;
    using Microsoft.AspNetCore.Hosting.Server.Features;

    [LayoutControl(ControlId)]
    public class HtmlView : SkinableScreenControl
    {
        /// <summary>
        /// Null while no server runs; ShutdownWebHost disposes and clears it, and Dispose calls
        /// that too.
        /// </summary>
        private IWebHost host;

        /// <summary>
        /// Set on the first OnPropertiesChanged that has properties, so that call always starts
        /// serving even if no value differs; it is never reset.
        /// </summary>
        private bool webHostStarted;

        /// <summary>
        /// Auto starts the server only when WebContentUrl is a non-empty file URI, Hosted always
        /// starts it, and any other value loads the URL directly.
        /// </summary>
        public enum WebHostOptions
        {
            Auto = 0,
            Link = 1,
            Hosted = 2
        }

        public HtmlViewModel ViewModel { get; protected set; }

        public const string ControlId = "HtmlView";

        static HtmlView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HtmlView), new FrameworkPropertyMetadata(typeof(HtmlView)));
        }

        /// <summary>
        /// Attached to the browser in OnApplyTemplate and kept updated with credentials and the
        /// current URL by OnPropertiesChanged.
        /// </summary>
        private HtmlRequestHandler requestFilter = new HtmlRequestHandler();

        public HtmlView()
        {
            this.ViewModel = new HtmlViewModel();
            this.DataContext = this.ViewModel;

            // Also the URL loaded in non-hosted mode when WebContentUrl is empty.
            WebRootUrl = "wwwroot";
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a template part named browser that is a ChromiumWebBrowser gets the request
            // handler; otherwise requests go unfiltered.
            if (this.Template.FindName("browser", this) is CefSharp.Wpf.ChromiumWebBrowser browser)
            {
                browser.RequestHandler = this.requestFilter;
            }
        }

        private void StartWebHost()
        {
            var useHostedWebServer = UseWebHost == WebHostOptions.Hosted;
            if (UseWebHost == WebHostOptions.Auto)
            {
                useHostedWebServer = !string.IsNullOrEmpty(WebContentUrl) && new Uri(WebContentUrl).IsFile;
            }

            if (useHostedWebServer)
            {
                if (host != null)
                {
                    throw new InvalidOperationException($"The web host is already started! You tried to restart and already started host without shutting down first.");
                }

                // Port 0 lets the operating system pick a free port on the loopback interface, so the
                // real address is read back after Start.
                // A relative WebRootUrl, such as the default "wwwroot", lies under the content root.
                host = new WebHostBuilder()
                    .UseKestrel()
                    .UseUrls("http://127.0.0.1:0")
                    .UseContentRoot(new Uri(WebContentUrl).LocalPath)
                    .UseWebRoot(Uri.TryCreate(WebRootUrl, UriKind.Absolute, out var webRoot) ? webRoot.LocalPath : WebRootUrl)
                    .UseStartup<KestrelStartup>()
                    .Build();
                host.Start();

                var address = host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.FirstOrDefault();
                if (address != null)
                {
                    // Query is appended as is, so a query such as ?id=3 needs its own leading '?'.
                    ViewModel.HostedUrl = address.Replace("[::]", "localhost") + Query;
                    Trace.WriteLine("Web server started at address: " + address);
                }

                // WaitForShutdown blocks until the host stops, so it runs on a pool thread to log
                // the shutdown without holding the UI thread.
                Task.Run(() =>
                {
                    host.WaitForShutdown();
                    Trace.WriteLine("Web server " + address + " shutdown.");
                });
            }
            else
            {
                // Without the server the browser loads WebContentUrl itself, or WebRootUrl when
                // the content URL is empty, plus Query.
                ViewModel.HostedUrl = (string.IsNullOrEmpty(WebContentUrl) ? WebRootUrl : WebContentUrl) + Query;
            }
        }

        private void ShutdownWebHost()
        {
            if (host != null)
            {
                host.Dispose();
                host = null;
            }
        }

        protected override void OnPropertiesChanged()
        {
            // Properties are read and the server restarted only on the dispatcher thread; calls
            // from other threads are queued there with BeginInvoke.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                if (Properties != null)
                {
                    ViewModel.SyncProperties(Properties);

                    // The old values are captured first so a change can be detected. The host is
                    // started on the first call and restarted when WebRootUrl, WebContentUrl, Query
                    // or UseWebHost changes.
                    var rootDir = WebRootUrl;
                    var contentDir = WebContentUrl;
                    var hostMode = UseWebHost;
                    var oldQuery = Query;
                    // Credentials go to the request handler on every call, even when nothing else
                    // changed and no restart follows.
                    if (Properties.TryGetValue("UserName", out var userName))
                    {
                        requestFilter.UserName = (string)userName.Value;
                    }
                    if (Properties.TryGetValue("Password", out var password))
                    {
                        requestFilter.Password = (string)password.Value;
                    }

                    if (Properties.TryGetValue("UseWebHost", out var useBuiltInWebHost))
                    {
                        // Accepts a member name such as Hosted or a numeric string such as 2; any
                        // other text throws.
                        UseWebHost = (WebHostOptions)Enum.Parse(typeof(WebHostOptions), (string)useBuiltInWebHost.Value);
                    }

                    if (Properties.TryGetValue("WebContentUrl", out var webContentUrl))
                    {
                        // Environment variables are expanded before the comparison below, so the
                        // expanded text is what decides whether a restart is needed.
                        WebContentUrl = Environment.ExpandEnvironmentVariables((string)webContentUrl.Value);
                    }

                    if (Properties.TryGetValue("WebRootUrl", out var webRootUrl))
                    {
                        WebRootUrl = Environment.ExpandEnvironmentVariables((string)webRootUrl.Value);
                    }

                    if (Properties.TryGetValue("Query", out var query))
                    {
                        Query = Environment.ExpandEnvironmentVariables((string)query.Value);
                    }

                    if (!webHostStarted || rootDir != WebRootUrl || contentDir != WebContentUrl || hostMode != UseWebHost || oldQuery != Query)
                    {
                        // restart the web host
                        webHostStarted = true;
                        // ShutdownWebHost must run first to clear host, or StartWebHost would
                        // throw; the handler's Url is copied only after HostedUrl is recomputed.
                        ShutdownWebHost();
                        StartWebHost();
                        requestFilter.Url = ViewModel.HostedUrl;
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }
        }

        public override void Dispose()
        {
            ViewModel.Dispose();
            ShutdownWebHost();
            base.Dispose();
        }

        /// <summary>
        /// Gets or sets how the web content is served.
        /// When hosted, the control runs its own Kestrel server for rendering HTML content.
        /// </summary>
        public WebHostOptions UseWebHost { get; set; }

        public string WebContentUrl { get; set; }

        /// <summary>
        /// Gets or sets the URL which maps to the root folder of the web server (wwwroot).
        /// </summary>
        public string WebRootUrl { get; set; }

        /// <summary>
        /// Gets or sets the url query.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Defines startup behaviors for the Kestrel web host and configures it to serve the wwwroot directory.
        /// </summary>
        public class KestrelStartup
        {
            public void ConfigureServices(IServiceCollection services)
            {
                services.AddDirectoryBrowser();
            }

            public void Configure(IApplicationBuilder app, IHostingEnvironment enviroment)
            {
                // Rewrites a folder request such as / to its default file, e.g. index.html; it
                // only changes the path, so it must come before the file server that serves it.
                app.UseDefaultFiles();

                var contentTypeProvider = new FileExtensionContentTypeProvider();
                // The static file middleware returns 404 for extensions it has no type for, so
                // these mappings let files such as .wasm and .dll be served.
                contentTypeProvider.Mappings[".wasm"] = "application/wasm";
                contentTypeProvider.Mappings[".dll"] = "application/octet-stream";
                contentTypeProvider.Mappings[".json"] = "application/json";
                contentTypeProvider.Mappings[".js"] = "application/javascript";
                contentTypeProvider.Mappings[".css"] = "text/css";

                // Files come from the web root set by UseWebRoot in StartWebHost; an empty
                // RequestPath mounts them at the site root.
                var mountPath = Path.Combine(enviroment.WebRootPath);
                app.UseFileServer(new FileServerOptions()
                {
                    FileProvider = new PhysicalFileProvider(mountPath),
                    RequestPath = new PathString(""),
                    StaticFileOptions =
                    {
                        ContentTypeProvider = contentTypeProvider
                    }
                });
            }
        }
    }
}
