// Stand-in for Xilium.CefGlue's scheme and resource handler classes, as far as the client's code names
// them: no scheme handler is registered, so nothing here is called.
using System.IO;

namespace Xilium.CefGlue
{
    public abstract class CefSchemeHandlerFactory
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
    }

    public abstract class CefResourceHandler
    {
        protected abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        protected abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);

        protected abstract bool CanGetCookie(CefCookie cookie);

        protected abstract bool CanSetCookie(CefCookie cookie);

        protected abstract void Cancel();

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class CefRequest
    {
        public string Url { get; set; }
    }

    public sealed class CefResponse
    {
    }

    public sealed class CefCallback
    {
    }

    public sealed class CefCookie
    {
    }
}
