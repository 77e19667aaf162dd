using System;
using System.Linq;
using CefSharp;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Class to ensure all web requests are processed
    /// </summary>
    class HtmlRequestHandler : IRequestHandler
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The address the view shows. The credentials are given to its host alone.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Called on the CEF IO thread before a resource request is loaded. The |browser| and |frame| values
        /// represent the source of the request, and may be NULL for requests originating from service
        /// workers or CefURLRequest. To optionally filter cookies for the request return a
        /// CefCookieAccessFilter object. The |request| object cannot be modified in this callback.
        /// _ICefRequestHandler::GetAuthCredentials will be called prior to this function if
        /// the URL's domain matches a previously registered authentication domain.
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="frame">the frame object, may be null.</param>
        /// <param name="request">the request object</param>
        /// <param name="isNavigation">
        /// MayBeEmpty(if true the request is a frame navigation; if false the request is
        /// some other type of request)
        /// </param>
        /// <param name="isDownload">
        /// MayBeEmpty(if true the request is a download; if false the request is some
        /// other type of request)
        /// </param>
        /// <param name="requestInitiator">
        /// the request initiator eg. http://google.com
        /// </param>
        /// <param name="disableDefaultHandling">
        /// Set to true to disable default handling of the request, in which case it
        /// will need to be handled via _ICefResourceRequestHandler::GetResourceHandler
        /// or it will be canceled(resulting in ERR_BLOCKED_BY_CLIENT for a web request).
        /// </param>
        /// <returns>
        /// To allow the resource to load using the default network loader return
        /// NULL.To specify a handler for the resource return a
        /// CefResourceRequestHandler object.To redirect or modify the resource return
        /// ReturnValue.ContinueAsync and execute the callback either synchronously
        /// or asynchronously with the modified resource request.
        /// </returns>
        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }

        /// <summary>
        /// Called before browser navigation. Return true to cancel the navigation or
        /// false to allow the navigation to proceed. The |request| object cannot be
        /// modified in this callback.
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="frame">the frame object, may be null.</param>
        /// <param name="request">the request object</param>
        /// <param name="userGesture">True if triggered by a gesture</param>
        /// <param name="isRedirect">True if the navigation is a redirect</param>
        /// <returns>
        /// return true to cancel the navigation or false to allow the navigation to
        /// proceed.
        /// </returns>
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// Called on multiple browser threads to validate the server certificate
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="errorCode">
        /// the error code value, for correct values see
        /// https://chromium.googlesource.com/chromium/src/+/master/net/base/net_error_list.h
        /// </param>
        /// <param name="requestUrl">the requested url</param>
        /// <param name="sslInfo">
        /// container for SSL certificate information, may be null if the
        /// connection wasn't encrypted
        /// </param>
        /// <param name="callback">
        /// You must dispose of this value manually or use the using statement,
        /// if you do not Continue or CancelAsync will not be called
        /// </param>
        /// <returns>
        /// Return true and call IRequestCallback.Continue either in this
        /// method or at a later time to continue or cancel the request.Return false
        /// to cancel the request immediately.
        /// </returns>
        public bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode,
                                        string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return true;
        }

        /// <summary>
        /// Called on the UI thread before OnBeforePopup is called. A return value of
        /// true will cancel the popup creation. Return false to continue with popup
        /// creation. If popup window creation will be handled using
        /// IDisplayHandler::OnContentsDisplayoffscreen then use the callback parameter
        /// to indicate the window handle if the new browser will be windowless.
        /// _Note: In most cases this method will force a browser driven navigation
        /// which is problematic with navigation history controlled by ChromiumWebBrowser.A better approach
        /// is to manually manage popups yourself(by means of ILifeSpanHandler) or disable handling using
        /// CefCustomCommandLineArgs.DisableFeatures.Popups and have popups open in the default system browser 
        /// </summary>
        /// <param name="chromiumWebBrowser">The ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="frame">The frame object</param>
        /// <param name="targetUrl">The target URL</param>
        /// <param name="targetDisposition">The popup disposition</param>
        /// <param name="userGesture">True if triggered by a gesture</param>
        /// <returns>
        /// Return true to cancel creation of the popup window.Return false to
        /// proceed with default handling.
        /// </returns>
        public bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            //NOTE: In some cases manual popup handlers(LifeSpanHandler) is preferred, more info can be found https://github.com/cefsharp/CefSharp/issues/1869
            return true;
        }

        /// <summary>
        /// Called when related to a plugin crash
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="pluginPath">the plugin path that crashed</param>
        public void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath)
        {
        }

        /// <summary>
        /// Called when JavaScript requests a specific storage quota size.
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="originUrl">the origin of the page making the request</param>
        /// <param name="newSize">the requested quota size in bytes</param>
        /// <param name="callback">Callback interface used for asynchronous continuation of url requests.</param>
        /// <returns>
        /// Return true to continue the request and call IRequestCallback.Continue either in this
        /// method or at a later time to grant or deny the request.
        /// </returns>
        public bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            return true;
        }

        /// <summary>
        /// Called when the renderer process termination is detected. Multiple causes of this event have
        /// been observed. If the WebGL GPU blacklist is not disabled(using
        /// --disable-gpu-blacklist) and you are using WebGL then you may see renderer process termination
        /// more commonly.
        /// More information about the inner workings of process termination can be found at https://bitbucket.org/chromiumembedded/cef/wiki/GeneralUsage
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">the browser object</param>
        /// <param name="status">the status code</param>
        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
        {
        }

        /// <summary>
        /// Called when the render process creates the underling Blink View
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        public void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        /// <summary>
        /// Called to handle requests for client certificate selection.
        /// </summary>
        /// <param name="chromiumWebBrowser">the ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="isProxy">True if the server is an SSL proxy.</param>
        /// <param name="host">the host</param>
        /// <param name="port">the port</param>
        /// <param name="certificates">
        /// A) You may use filter this collection in any way and pass it
        /// to the callback.
        /// B) If you have no preference then simply pass in the provided collection.
        /// C) You can leave the collection empty(if you definitely do not have a
        /// suitable certificate) and call Continue with null - this will avoid
        /// a prompt being shown to the user asking to pick a cert. This can be
        /// useful in certain situations(.Net Core support)
        /// </param>
        /// <param name="callback">
        /// Callback interface used for asynchronous continuation of
        /// client certificate selection
        /// </param>
        /// <returns>
        /// See <see cref="CefSharp">CefSharp.ISelectClientCertificateCallback.Select(System.Security.Cryptography.X509Certificates.X509Certificate2Collection)</see>
        /// for more information
        /// </returns>
        public bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            return true;
        }

        /// <summary>
        /// Called on the IO thread when the browser needs credentials from the user.
        /// </summary>
        /// <param name="chromiumWebBrowser">The ChromiumWebBrowser control</param>
        /// <param name="browser">The browser object</param>
        /// <param name="originUrl">The origin url</param>
        /// <param name="isProxy">If true the request contains proxy credentials</param>
        /// <param name="host">The host making the authentication request</param>
        /// <param name="port">The port making the authentication request</param>
        /// <param name="realm">The realm</param>
        /// <param name="scheme">The protection scheme.This will be one of:
        /// Basic, Digest, NTLM, Negotiate</param>        
        /// <param name="callback">
        /// Callback interface used for asynchronous continuation of authentication
        /// requests.
        /// </param>
        /// <returns>
        /// Return true and call IAuthCallback.Continue(username, password)
        /// either in this method or at a later time to supply the user's credentials.
        /// Return false to use default credentials (only works for basic authentication
        /// schemes)
        /// </returns>
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // A challenge from another host, a site or a proxy the browser meets, is refused: the
            // credentials go to the configured host alone.
            if (!Uri.TryCreate(Url, UriKind.Absolute, out var url) || !string.Equals(url.Host, host, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            callback.Continue(UserName, Password);

            return true;
        }
    }
}
