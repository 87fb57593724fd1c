// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Droid.Views, .Fragging, .Fragging.Fragments): activities, the splash screen,
// fragments and dialog fragments that own a binding context whose DataContext is their view model.
using System;
using Android.App;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Droid.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>What MvxActivity and MvxFragmentActivity share: setup on first use, the view model from the intent.</summary>
    internal static class MvxActivityHelper
    {
        public static void OnCreate(Activity activity, IMvxAndroidView view, Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(activity.ApplicationContext, activity.GetType().Assembly)?.EnsureInitialized();
            if (view.DataContext != null || !Mvx.TryResolve<IMvxAndroidViewModelLoader>(out var loader))
                return;
            // The saved-state argument is always null in this stub, so the view model is rebuilt
            // from the intent alone. MvvmCross reads the saved view model state out of the bundle
            // and passes it to the loader.
            var viewModel = loader.Load(activity.Intent, null, MvxAndroidViewsContainer.ViewModelTypeOf(activity.GetType()));
            if (viewModel != null)
                view.ViewModel = viewModel;
        }
    }

    public class MvxActivity : Activity, IMvxAndroidView
    {
        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        /// <summary>Inflates the layout with bindings to the view model.</summary>
        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxActivityHelper.OnCreate(this, this, bundle);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }
    }

    /// <summary>
    /// The launcher screen: OnCreate runs the app's Setup once and shows the layout; once it is resumed the app start
    /// (IMvxAppStart) shows the first view model.
    /// </summary>
    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        public const int NoContent = 0;
        private readonly int _resourceId;
        private bool _started;

        protected MvxSplashScreenActivity(int resourceId = NoContent)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            var setup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext, GetType().Assembly)
                ?? throw new InvalidOperationException("No Setup class (a subclass of MvxAndroidSetup) was found");
            // Setup runs synchronously on the UI thread in this stub. MvvmCross's splash screen
            // starts it on a background thread and triggers the first navigation once it has
            // completed.
            setup.EnsureInitialized();
            base.OnCreate(bundle);
            if (_resourceId != NoContent)
                SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
                return;
            _started = true;
            TriggerFirstNavigate();
        }

        protected virtual void TriggerFirstNavigate() => Mvx.Resolve<IMvxAppStart>().Start();
    }
}

namespace Cirrious.MvvmCross.Droid.Views.Attributes
{
    /// <summary>Names the view model a view shows when its ViewModel property does not say it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel) { ViewModel = viewModel; }
        public Type ViewModel { get; }
    }
}

namespace Cirrious.MvvmCross.Droid.Fragging
{
    using Cirrious.MvvmCross.Droid.Views;

    public class MvxFragmentActivity : AndroidX.Fragment.App.FragmentActivity, IMvxAndroidView
    {
        protected MvxFragmentActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxActivityHelper.OnCreate(this, this, bundle);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }
    }
}

namespace Cirrious.MvvmCross.Droid.FullFragging.Fragments
{
    /// <summary>A fragment with a binding context (MvxFragment, MvxDialogFragment).</summary>
    public interface IMvxFragmentView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }
}

namespace Cirrious.MvvmCross.Droid.Fragging.Fragments
{
    /// <summary>A fragment whose view model is set by its host (`new XFragment { ViewModel = ... }`); bindings end with its view.</summary>
    public class MvxFragment : AndroidX.Fragment.App.Fragment, IMvxFragmentView
    {
        public MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet()
        {
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }

    public class MvxDialogFragment : AndroidX.Fragment.App.DialogFragment, IMvxFragmentView
    {
        public MvxDialogFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet()
        {
        }

        /// <summary>Points the binding context at the hosting activity, so BindingInflate can run inside OnCreateDialog.</summary>
        public void EnsureBindingContextSet(Bundle savedInstanceState)
        {
            if (BindingContext is MvxAndroidBindingContext context && Activity != null)
                context.Context = Activity;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }
}
