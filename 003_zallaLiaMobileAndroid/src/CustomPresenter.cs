using System;
using System.Collections.Generic;
using Android.App;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Android
{
    /// <summary>
    /// Opens each view model's activity, except where a fragment host registered the view model
    /// type and shows it inside itself. A view model handed in with RegisterRequests is shown as
    /// that instance the next time its type is asked for.
    /// </summary>
    public class CustomPresenter : MvxAndroidViewPresenter, ICustomPresenter
    {
        private readonly Dictionary<Type, IFragmentHost> _hosts = new Dictionary<Type, IFragmentHost>();
        private readonly Dictionary<Type, IMvxViewModel> _requests = new Dictionary<Type, IMvxViewModel>();

        public void Register(Type viewModelType, IFragmentHost host)
        {
            lock (_hosts)
            {
                _hosts[viewModelType] = host;
            }
        }

        public void RegisterRequests(Type viewModelType, IMvxViewModel request)
        {
            lock (_requests)
            {
                _requests[viewModelType] = request;
            }
        }

        public override void Show(MvxViewModelRequest request)
        {
            IMvxViewModel viewModel;
            lock (_requests)
            {
                if (_requests.TryGetValue(request.ViewModelType, out viewModel))
                {
                    _requests.Remove(request.ViewModelType);
                }
            }
            if (viewModel != null)
            {
                request = new MvxViewModelInstanceRequest(viewModel);
            }

            IFragmentHost host;
            lock (_hosts)
            {
                _hosts.TryGetValue(request.ViewModelType, out host);
            }

            // A host whose activity has gone shows nothing; the view model then gets its own screen.
            var hostActivity = host as Activity;
            if (host != null && (hostActivity == null || !hostActivity.IsDestroyed) && host.Show(request))
            {
                return;
            }

            base.Show(request);
        }
    }
}
