/*
 * Gives CEF one render-process handler that is created with the app and returned each time one is
 * requested.
 */
using Xilium.CefGlue;

namespace LantaVan
{
	internal class LantaVanCefApp : CefApp
	{
		private CefRenderProcessHandler _renderProcessHandler;

		public LantaVanCefApp()
		{
			_renderProcessHandler = new LantaVanRenderProcessHandler();
		}

		protected override CefRenderProcessHandler GetRenderProcessHandler()
		{
			return _renderProcessHandler;
		}
    }
}
