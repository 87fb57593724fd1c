/*
 * Bootstrap action that has MvvmCross setup load the WebBrowser plugin through its PluginLoader.
 */
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore.Plugins;

namespace zallaLia.Mobile.Android.Bootstrap
{
	public class WebBrowserPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader>
	{
	}
}
