// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.ViewModels): property change notification, navigation and the view model life cycle.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    /// <summary>
    /// This stub declares no SaveState; MvvmCross's IMvxViewModel also has SaveState(IMvxBundle)
    /// beside Init, ReloadState and Start.
    /// </summary>
    public interface IMvxViewModel
    {
        MvxRequestedBy RequestedBy { get; set; }
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        /// <summary>Runs on the registered main thread dispatcher, or at once when there is none.</summary>
        protected void InvokeOnMainThread(Action action)
        {
            IMvxMainThreadDispatcher dispatcher = null;
            if (Mvx.TryResolve<IMvxMainThreadDispatcher>(out var mainThread))
                dispatcher = mainThread;
            else if (Mvx.TryResolve<IMvxViewDispatcher>(out var viewDispatcher))
                dispatcher = viewDispatcher;
            if (dispatcher != null)
                dispatcher.RequestMainThreadAction(action);
            else
                action();
        }
    }

    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        protected void RaisePropertyChanged(string whichProperty)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        protected virtual void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs));
        }
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
            => ShowViewModel(typeof(TViewModel), new MvxBundle(MvxBundleValues.ToDictionary(parameterValuesObject)), presentationBundle, requestedBy);

        protected bool ShowViewModel<TViewModel>(IDictionary<string, string> parameterValues, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
            => ShowViewModel(typeof(TViewModel), new MvxBundle(parameterValues), presentationBundle, requestedBy);

        protected bool ShowViewModel<TViewModel>(IMvxBundle parameterBundle, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
            => ShowViewModel(typeof(TViewModel), parameterBundle, presentationBundle, requestedBy);

        protected bool ShowViewModel(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
        {
            var request = new MvxViewModelRequest(viewModelType, parameterBundle, presentationBundle, requestedBy ?? MvxRequestedBy.UserAction);
            return Mvx.TryResolve<IMvxViewDispatcher>(out var dispatcher) && dispatcher.ShowViewModel(request);
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
            => Mvx.TryResolve<IMvxViewDispatcher>(out var dispatcher) && dispatcher.ChangePresentation(hint);
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public MvxRequestedBy RequestedBy { get; set; }

        public void Init(IMvxBundle parameters)
        {
            InitFromBundle(parameters);
        }

        public void ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        public virtual void Start()
        {
        }

        /// <summary>Calls the view model's public Init methods with arguments from the bundle.</summary>
        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
            MvxBundleValues.CallBundleMethods(this, "Init", parameters);
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
            MvxBundleValues.CallBundleMethods(this, "ReloadState", state);
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }
}
