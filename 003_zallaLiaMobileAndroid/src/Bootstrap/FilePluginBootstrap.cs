/*
 * Bootstrap action that has MvvmCross setup load the File plugin through its PluginLoader.
 */
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore.Plugins;

namespace zallaLia.Mobile.Android.Bootstrap
{
    public class FilePluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.File.PluginLoader>
    {
    }
}
