// Stand-in for MvvmCross 3 (Droid plugin parts, found by the portable loaders as "{plugin namespace}.Droid.Plugin"):
// the file store rooted at the app's files folder, and the web browser task as an ACTION_VIEW intent.
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Droid.Platform;

namespace Cirrious.MvvmCross.Plugins.File.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            if (Mvx.TryResolve<IMvxAndroidGlobals>(out var globals))
                MvxFileStore.BasePath = globals.ApplicationContext.FilesDir.Path;
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.WebBrowser.Droid
{
    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        public void ShowWebPage(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
                activity.StartActivity(intent);
            else
                Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());
    }
}
