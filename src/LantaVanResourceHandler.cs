/*
 * Opens any absolute http or https request URL with Process.Start, which hands it to the system's
 * default handler, and returns false so CEF gets no content from this handler. The remaining
 * overrides refuse cookies and report no response data.
 */
using System;
using System.IO;
using Xilium.CefGlue;
using System.Diagnostics;

namespace LantaVan
{
	internal class LantaVanResourceHandler : CefResourceHandler
	{
		protected override bool ProcessRequest(CefRequest request, CefCallback callback)
		{
			Uri uri;
			if (Uri.TryCreate(request.Url, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				Process.Start(uri.AbsoluteUri);
			}
			return false;
		}

		protected override void Cancel()
		{
		}

		protected override void Dispose(bool disposing)
		{
		}

		protected override bool CanGetCookie(CefCookie cookie)
		{
			return false;
		}

		protected override bool CanSetCookie(CefCookie cookie)
		{
			return false;
		}

		protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
		{
			// A length of -1 tells CEF that the response length is unknown.
			responseLength = -1;
			redirectUrl = null;
		}

		protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
		{
			bytesRead = 0;
			return false;
		}
	}
}
