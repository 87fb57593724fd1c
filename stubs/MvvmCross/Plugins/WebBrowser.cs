// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.WebBrowser): the task that opens a web page; the platform plugin supplies it.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();
    }
}
