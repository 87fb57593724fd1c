/*
 * Bootstrap action that has MvvmCross setup load the Network plugin through its PluginLoader.
 */
using Cirrious.MvvmCross.Plugins.Network;
using Cirrious.CrossCore.Plugins;

namespace zallaLia.Mobile.Android.Bootstrap
{
	public class NetworkPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.Network.PluginLoader>
    {
    }
}
