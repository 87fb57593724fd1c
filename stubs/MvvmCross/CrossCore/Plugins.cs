// Stand-in for MvvmCross 3 (Cirrious.CrossCore.Plugins): plugin loaders and the bootstrap action that loads one.
using System;
using System.Linq;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore.Platform
{
    public interface IMvxBootstrapAction
    {
        void Run();
    }
}

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    /// <summary>
    /// Loads a plugin once: its portable registrations, then the platform part, a class named
    /// "{plugin namespace}.Droid.Plugin" (an IMvxPlugin) in any loaded assembly, when there is one.
    /// </summary>
    public abstract class MvxPluginLoader : IMvxPluginLoader
    {
        private int? _loadedIn;

        /// <summary>Loads once per container: after Mvx.ClearAll the plugin registers again.</summary>
        public void EnsureLoaded()
        {
            lock (this)
            {
                if (_loadedIn == Mvx.Generation)
                    return;
                _loadedIn = Mvx.Generation;
            }
            Load();
            var platformName = GetType().Namespace + ".Droid.Plugin";
            var platformType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(platformName, false))
                .FirstOrDefault(t => t != null && typeof(IMvxPlugin).IsAssignableFrom(t));
            if (platformType != null)
                ((IMvxPlugin)Activator.CreateInstance(platformType)).Load();
        }

        protected virtual void Load()
        {
        }
    }

    public class MvxPluginBootstrapAction<TPlugin> : IMvxBootstrapAction where TPlugin : IMvxPluginLoader
    {
        public virtual void Run()
        {
            var instance = typeof(TPlugin).GetField("Instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null);
            ((IMvxPluginLoader)(instance ?? Activator.CreateInstance(typeof(TPlugin)))).EnsureLoaded();
        }
    }
}
