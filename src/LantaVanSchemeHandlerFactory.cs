/*
 * Creates a new LantaVanResourceHandler for each scheme request, so no handler state is shared
 * between requests.
 */
using Xilium.CefGlue;

namespace LantaVan
{
	internal class LantaVanSchemeHandlerFactory : CefSchemeHandlerFactory
	{
		protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
		{
            return new LantaVanResourceHandler();
		}
	}
}
