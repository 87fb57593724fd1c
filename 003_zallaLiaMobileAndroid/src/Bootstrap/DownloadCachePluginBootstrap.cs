/*
 * Bootstrap action that has MvvmCross setup load the DownloadCache plugin through its
 * PluginLoader.
 */
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Cirrious.CrossCore.Plugins;

namespace zallaLia.Mobile.Android.Bootstrap
{
	public class DownloadCachePluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.DownloadCache.PluginLoader>
	{
	}
}
