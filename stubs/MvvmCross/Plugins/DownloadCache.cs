// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.DownloadCache): the image download cache; its parts come with the platform plugin.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.DownloadCache
{
    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();
    }
}
