/*
 * Bootstrap action that has MvvmCross setup load the Messenger plugin through its PluginLoader.
 */
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore.Plugins;

namespace zallaLia.Mobile.Android.Bootstrap
{
	public class MessengerPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.Messenger.PluginLoader>
	{
	}
}
