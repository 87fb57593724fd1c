using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using NorteNix.Pak;
using zallaLia.Mobile.Android.Bindings;
using zallaLia.Mobile.Android.Errors;
using zallaLia.Mobile.Android.IO;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Services.Logging;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.DeviceInteraction;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.IO;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Services.Logging.Raygun;

namespace zallaLia.Mobile.Android
{
    /// <summary>
    /// Found by the splash screen: registers the platform services the core's App leaves to the
    /// device, then the app itself, the presenter with its fragment hosts and the custom binding.
    /// The plugins load through the bootstraps in Bootstrap/, the converters by their class names.
    /// </summary>
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        /// <summary>
        /// Runs before the App: its databases need the storage paths while it initialises.
        /// </summary>
        protected override void InitializeFirstChance()
        {
            Mvx.LazyConstructAndRegisterSingleton<IBaseStoragePathProvider, AndroidBaseStoragePathProvider>();
            Mvx.LazyConstructAndRegisterSingleton<IErrorHandler, ErrorHandler>();
            Mvx.LazyConstructAndRegisterSingleton<IThumbnailGenerator, ThumbnailGenerator>();
            Mvx.LazyConstructAndRegisterSingleton<IIdleTimer, IdleTimer>();
            Mvx.RegisterType<IFileAdapter, FileAdapter>();
            // A reader keeps the archive it opened, so each plan loop gets its own.
            Mvx.RegisterType<IPakReader, PakReader>();
            base.InitializeFirstChance();
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        /// <summary>
        /// The loggers need the App's logger service; once registered they are started together.
        /// </summary>
        protected override void InitializeLastChance()
        {
            var fileLogger = Mvx.IocConstruct<DroidFileDeviceLogger>();
            Mvx.RegisterSingleton<IDroidFileDeviceLogger>(fileLogger);
            Mvx.RegisterSingleton<IFileDeviceLogger>(fileLogger);
            fileLogger.RegisterLogger(LoggerProvider.LocalFile);

            var raygunLogger = Mvx.IocConstruct<Services.Logging.Raygun.RaygunLogger>();
            Mvx.RegisterSingleton<IRaygunLogger>(raygunLogger);
            Mvx.RegisterSingleton<ICloudLogger>(raygunLogger);
            raygunLogger.RegisterLogger(LoggerProvider.Raygun);

            Mvx.Resolve<IAppLoggerService>().StartLogger();
            base.InitializeLastChance();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new CustomPresenter();
            Mvx.RegisterSingleton<ICustomPresenter>(presenter);
            return presenter;
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextView>("BackgroundColor", view => new TextViewColourBinding(view));
            base.FillTargetFactories(registry);
        }

        /// <summary>
        /// The layouts name the app's own views and the pager indicator.
        /// </summary>
        protected override IList<Assembly> AndroidViewAssemblies
        {
            get
            {
                var assemblies = base.AndroidViewAssemblies;
                assemblies.Add(typeof(CirclePageIndicator).Assembly);
                return assemblies;
            }
        }
    }
}
