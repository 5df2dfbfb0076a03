/*
 * Read-only event data for title changes, plugin crashes and render process terminations, each set
 * once in its constructor and read by CefWebBrowser's handlers.
 */
namespace Xilium.CefGlue.WindowsForms
{
    using System;

    public sealed class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }

    public sealed class PluginCrashedEventArgs : EventArgs
    {
        public PluginCrashedEventArgs(string pluginPath)
        {
            PluginPath = pluginPath;
        }

        public string PluginPath { get; private set; }
    }

    public sealed class RenderProcessTerminatedEventArgs : EventArgs
    {
        public RenderProcessTerminatedEventArgs(CefTerminationStatus status)
        {
            Status = status;
        }

        public CefTerminationStatus Status { get; private set; }
    }
}
