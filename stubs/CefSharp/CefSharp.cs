// Stand-in for CefSharp (the Chromium Embedded Framework for .NET), which cannot be had here.
// Written from 031's HtmlView and HtmlRequestHandler: the types the request handler's methods name,
// and the one callback member it calls. No browser engine runs here, so nothing calls the handler.
namespace CefSharp
{
    public interface IWebBrowser { }

    public interface IBrowser { }

    public interface IFrame { }

    public interface IRequest { }

    public interface IRequestCallback { }

    public interface ISslInfo { }

    public interface IResourceRequestHandler { }

    public interface ISelectClientCertificateCallback { }

    public interface IAuthCallback
    {
        void Continue(string username, string password);
    }

    /// <summary>What the browser asks of its host while it loads pages.</summary>
    public interface IRequestHandler { }

    public enum CefErrorCode { }

    public enum CefTerminationStatus { }

    public enum WindowOpenDisposition { }
}
