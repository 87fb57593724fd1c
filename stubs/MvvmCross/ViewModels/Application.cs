// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.ViewModels): the application, its start, view model locators and the loader.
using System;
using Cirrious.CrossCore;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxViewModelLocator
    {
        IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState);
    }

    public interface IMvxViewModelLocatorCollection
    {
        IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request);
    }

    public interface IMvxApplication : IMvxViewModelLocatorCollection
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    /// <summary>Builds the view model through the IoC, then runs Init, ReloadState and Start.</summary>
    public class MvxDefaultViewModelLocator : IMvxViewModelLocator
    {
        public virtual IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
            RunViewModelLifecycle(viewModel, parameterValues, savedState);
            return viewModel;
        }

        protected void RunViewModelLifecycle(IMvxViewModel viewModel, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            viewModel.Init(parameterValues ?? new MvxBundle());
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Start();
        }
    }

    public abstract class MvxApplication : IMvxApplication
    {
        private IMvxViewModelLocator _defaultLocator;

        public virtual void Initialize()
        {
        }

        public IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request)
        {
            return _defaultLocator ?? (_defaultLocator = CreateDefaultViewModelLocator());
        }

        protected virtual IMvxViewModelLocator CreateDefaultViewModelLocator()
        {
            return new MvxDefaultViewModelLocator();
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }

    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        /// <summary>
        /// The hint is passed on to ShowViewModel here, unlike MvvmCross's MvxAppStart, which only
        /// traces a non-null hint as ignored and shows the view model without it.
        /// </summary>
        public void Start(object hint = null)
        {
            ShowViewModel<TViewModel>(hint);
        }
    }

    /// <summary>Loads a requested view model through the application's locator.</summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest)
                return instanceRequest.ViewModelInstance;

            var locator = Mvx.Resolve<IMvxViewModelLocatorCollection>().FindViewModelLocator(request);
            var viewModel = locator.Load(request.ViewModelType, new MvxBundle(request.ParameterValues), savedState);
            if (viewModel != null)
                viewModel.RequestedBy = request.RequestedBy;
            return viewModel;
        }
    }
}
