// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Droid.Platform, .Views): MvxAndroidSetup, the view presenter and dispatchers,
// top-activity tracking and the translation between view-model requests and intents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Droid.Views.Attributes;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }

    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// The app's start-up: subclassed by the app's `Setup`, found and constructed (with the application context) by
    /// the splash screen or the first MvxActivity.
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }
        public virtual Assembly ExecutableAssembly => GetType().Assembly;
        public bool IsInitialized { get; private set; }

        public void EnsureInitialized()
        {
            if (!IsInitialized)
                Initialize();
        }

        /// <summary>
        /// Plugins (the bootstrap actions of the app assembly), the app (CreateApp, Initialize), the presenter and view
        /// dispatcher, value converters and target bindings, then the layout inflation settings.
        /// </summary>
        public virtual void Initialize()
        {
            IsInitialized = true;
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxAndroidMainThreadDispatcher());
            MvxAndroidLayouts.InstallInflateHook();
            InitializeFirstChance();

            foreach (var type in GetBootstrapOwningAssemblies().SelectMany(a => a.GetTypes())
                         .Where(t => !t.IsAbstract && typeof(IMvxBootstrapAction).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                ((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();

            if (!Mvx.CanResolve<IMvxViewModelLoader>())
                Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            var app = CreateApp();
            Mvx.RegisterSingleton<IMvxApplication>(app);
            Mvx.RegisterSingleton<IMvxViewModelLocatorCollection>(app);
            app.Initialize();

            var views = new MvxAndroidViewsContainer(GetViewAssemblies());
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(views);
            Mvx.RegisterSingleton<IMvxAndroidViewModelLoader>(views);
            Mvx.RegisterSingleton(views);
            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxAndroidViewDispatcher(presenter));

            var converters = new MvxValueConverterRegistry();
            foreach (var assembly in ValueConverterAssemblies.Distinct())
                converters.Fill(assembly);
            FillValueConverters(converters);
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
            var targets = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(targets);
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targets);
            Mvx.RegisterSingleton<IMvxTargetBindingFactory>(targets);

            MvxAndroidLayouts.ViewAssemblies = AndroidViewAssemblies.Distinct().ToList();
            MvxAndroidLayouts.ViewNamespaces = ViewNamespaces;
            InitializeLastChance();
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        /// <summary>Where IMvxBootstrapAction classes (the plugin bootstraps) are looked for.</summary>
        protected virtual Assembly[] GetBootstrapOwningAssemblies() => new[] { ExecutableAssembly };

        /// <summary>Where the activities shown for view models are looked for.</summary>
        protected virtual Assembly[] GetViewAssemblies() => new[] { ExecutableAssembly };

        /// <summary>Where classes named by layout elements are looked for.</summary>
        protected virtual IList<Assembly> AndroidViewAssemblies
            => new List<Assembly> { typeof(Android.Views.View).Assembly, typeof(MvxListView).Assembly, ExecutableAssembly };

        protected virtual IList<string> ViewNamespaces
            => new List<string> { "Android.Views", "Android.Widget", "Android.Webkit", "Cirrious.MvvmCross.Binding.Droid.Views" };

        /// <summary>Where value converters are looked for (registered by class name minus "ValueConverter"/"Converter").</summary>
        protected virtual IEnumerable<Assembly> ValueConverterAssemblies
            => new[] { ExecutableAssembly }.Concat(Mvx.TryResolve<IMvxApplication>(out var app) ? new[] { app.GetType().Assembly } : new Assembly[0]);

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }

    /// <summary>The one Setup of the process: the first non-abstract MvxAndroidSetup subclass, the calling app's assembly first.</summary>
    public static class MvxAndroidSetupSingleton
    {
        private static readonly object Lock = new object();
        private static MvxAndroidSetup _instance;

        /// <summary>As above, looking for the Setup class in appAssembly (the calling activity's) first.</summary>
        public static MvxAndroidSetup EnsureSingletonAvailable(Context applicationContext, Assembly appAssembly)
        {
            lock (Lock)
            {
                if (_instance != null)
                    return _instance;
                var assemblies = new[] { appAssembly, Assembly.GetEntryAssembly() }
                    .Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic).Distinct();
                var setupType = assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
                if (setupType == null)
                    return null;
                return _instance = (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
            }
        }
    }
}

namespace Cirrious.MvvmCross.Droid.Views
{
    using Cirrious.MvvmCross.Droid.Platform;

    /// <summary>The top of the Android stand-in's activity stack.</summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => Activity.Current;
    }

    /// <summary>Runs actions on the UI thread: through the host's Application.UiThreadHook, at once when there is none.</summary>
    public class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action)
        {
            var hook = Application.UiThreadHook;
            if (hook != null)
                hook(action);
            else
                action();
            return true;
        }
    }

    public class MvxAndroidViewDispatcher : MvxAndroidMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxAndroidViewPresenter _presenter;

        public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => _presenter.Show(request));
        public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
    }

    public interface IMvxAndroidViewModelRequestTranslator
    {
        Intent GetIntentFor(MvxViewModelRequest request);
    }

    public interface IMvxAndroidViewModelLoader
    {
        IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint);
    }

    /// <summary>
    /// Maps view-model types to the activities showing them (by the type of their ViewModel property) and carries
    /// requests to the new activity through the intent's "MvxLaunchData" extra.
    /// </summary>
    public class MvxAndroidViewsContainer : IMvxAndroidViewModelRequestTranslator, IMvxAndroidViewModelLoader
    {
        public const string ExtrasKey = "MvxLaunchData";
        private static readonly Dictionary<int, MvxViewModelRequest> Requests = new Dictionary<int, MvxViewModelRequest>();
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public MvxAndroidViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            foreach (var type in viewAssemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var viewModelType = type.GetCustomAttribute<MvxViewForAttribute>()?.ViewModel ?? ViewModelTypeOf(type);
                if (viewModelType != null && viewModelType != typeof(IMvxViewModel) && typeof(IMvxViewModel).IsAssignableFrom(viewModelType))
                    _views[viewModelType] = type;
            }
        }

        /// <summary>The type of the most derived ViewModel property (views hide the base one with `new`).</summary>
        public static Type ViewModelTypeOf(Type viewType)
            => Cirrious.MvvmCross.Binding.MvxFullBinding.FindProperty(viewType, "ViewModel")?.PropertyType;

        /// <summary>The activity for the view-model type, else for its nearest base type that has one.</summary>
        public Type GetViewType(Type viewModelType)
        {
            for (var t = viewModelType; t != null; t = t.BaseType)
                if (_views.TryGetValue(t, out var view))
                    return view;
            return null;
        }

        public Intent GetIntentFor(MvxViewModelRequest request) => GetIntentWithKeyFor(request).Item1;

        private Tuple<Intent, int> GetIntentWithKeyFor(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType)
                ?? throw new MvxException("View type not found for {0}", request.ViewModelType);
            var intent = new Intent(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext, viewType);
            int key;
            lock (Requests)
            {
                key = Requests.Count + 1;
                Requests[key] = request;
            }
            intent.PutExtra(ExtrasKey, key);
            return Tuple.Create(intent, key);
        }

        /// <summary>The request the intent carries, else a default request for the view's own view-model type.</summary>
        public IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint)
        {
            MvxViewModelRequest request = null;
            var key = intent?.GetIntExtra(ExtrasKey, 0) ?? 0;
            lock (Requests)
                Requests.TryGetValue(key, out request);
            if (request == null && viewModelTypeHint != null && !viewModelTypeHint.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(viewModelTypeHint))
                request = MvxViewModelRequest.GetDefaultRequest(viewModelTypeHint);
            return request == null ? null : Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, savedState);
        }
    }

    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>Shows a request by starting its activity from the top activity; a close hint finishes the activity showing that view model.</summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        protected Activity Activity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

        public virtual void Show(MvxViewModelRequest request) => Show(CreateIntentForRequest(request));

        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
            => Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(request);

        protected virtual void Show(Intent intent)
        {
            var activity = Activity;
            if (activity != null)
                activity.StartActivity(intent);
            else
                Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
                Close(close.ViewModelToClose);
        }

        public virtual void Close(IMvxViewModel viewModel)
        {
            var activity = Activity;
            if (activity is IMvxAndroidView view && view.ViewModel == viewModel)
                activity.Finish();
            else
                System.Diagnostics.Debug.WriteLine("MvxAndroidViewPresenter: ignoring close for {0}, the top activity shows another view model", viewModel?.GetType().Name);
        }
    }
}
