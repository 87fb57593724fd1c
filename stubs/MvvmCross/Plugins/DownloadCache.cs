// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.DownloadCache): only the plugin's loader, which 003's DownloadCachePluginBootstrap
// names; nothing in the app asks for the image cache itself.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.DownloadCache
{
    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();
    }
}
