// Stand-in for CefSharp.Wpf's ChromiumWebBrowser, which cannot be had here: a WPF control that
// holds the request handler HtmlView gives it. It loads and renders nothing.
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public IRequestHandler RequestHandler { get; set; }
    }
}
