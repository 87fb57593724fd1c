/*
 * Collects sign-up details and a local PIN, checks the PIN and connectivity, then registers the
 * account with the remote API and saves a local user profile. OnAddCommand runs its checks in
 * order, stops at the first failure with an alert, points the API at the entered server and starts
 * an asynchronous registration that reports back through OnRegistrationComplete. BusyWithAsync is
 * set true before the call and set false on each exit of the callback and in the catch. The view
 * model closes itself only after the profile is saved.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network;
using zallaLia.Mobile.Core.RemoteApi.Enrolement;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class AddUserProfileViewModel : MvxViewModel
    {
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IRemoteApi _api;
        private readonly IRepository<UserProfile> _profileRepo;
        private readonly ISessionContext _session;
        private string _emailAddress;
        private bool _busyWithAsync;
        private string _password;
        private string _server;
        private string _pin;
        private string _confirmPin;

        public AddUserProfileViewModel(IAlertDispatcher alertDispatcher, IRemoteApi api, IRepository<UserProfile> profileRepo, ISessionContext session)
        {
            _alertDispatcher = alertDispatcher;
            _api = api;
            _profileRepo = profileRepo;
            _session = session;

            // Assigning through the property rather than the field means the default host is
            // trimmed and bound views are notified.
            Server = "api.product.example";
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                // Trimming on assignment means the request and the saved profile both receive the
                // trimmed address.
                _emailAddress = value.Trim();
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        public bool BusyWithAsync
        {
            get { return _busyWithAsync; }
            set
            {
                _busyWithAsync = value; 
                RaisePropertyChanged(() => BusyWithAsync);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value; 
                RaisePropertyChanged(() => Password);
            }
        }

        public string Server
        {
            get { return _server; }
            set
            {
                _server = value.Trim();
                RaisePropertyChanged(() => Server);
            }
        }

        public string Pin
        {
            get { return _pin; }
            set
            {
                _pin = value; 
                RaisePropertyChanged(() => Pin);
            }
        }

        public string ConfirmPin
        {
            get { return _confirmPin; }
            set
            {
                _confirmPin = value; 
                RaisePropertyChanged(() => ConfirmPin);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // A new command wrapping OnAddCommand is built on each read of this property.
                return new MvxCommand(OnAddCommand);
            }
        }

        private void OnAddCommand()
        {
            // Only the first failing check is shown; for example, Pin "12" with ConfirmPin "12"
            // stops at the length check and never reaches the match check.
            if (string.IsNullOrEmpty(Pin))
            {
                _alertDispatcher.DisplayAlert("You must enter a PIN number.");
                return;
            }

            if (Pin.Length<4)
            {
                _alertDispatcher.DisplayAlert("Pin number must be at least 4 digits long");
                return;
            }

            if (Pin != ConfirmPin)
            {
                _alertDispatcher.DisplayAlert("The PIN numbers do not match.");
                return;
            }

            // Connectivity is checked only after the PIN checks, so PIN errors still appear
            // without a network.
            if (!_session.HasInternetConnection)
            {
                _alertDispatcher.DisplayAlert("You are not connected to the internet. Please connect to a network and try again.");
                return;
            }

            if (_session.WorkOffline)
            {
                _alertDispatcher.DisplayAlert("You are currently working offline. Please go online to continue.");
                return;
            }

            BusyWithAsync = true;

            // The API's server is set before the request is sent, so registration goes to whatever
            // host is currently entered.
            _api.Server = Server;

            var request = new UserRegistrationRequest
            {
                DeviceToken = _session.DeviceToken,
                DeviceVersion = "Something",
                EmailAddress = EmailAddress,
                Password = Password
            };

            try
            {                
                // The catch sees only exceptions thrown while starting the call; results,
                // including connection failures, come back through OnRegistrationComplete.
                _api.RegisterAccountAsync(request, OnRegistrationComplete);
            }
            catch (Exception e)
            {
                BusyWithAsync = false;
                _alertDispatcher.DisplayAlert(e.Message, "Could not connect to " + Server);
            }
        }

        /// <summary>
        /// Handles the reply in three stages: a transport failure, a rejection by the server, and
        /// then success, which saves the profile.
        /// </summary>
        private void OnRegistrationComplete(ApiResult<UserRegistrationResponse> result)
        {
            if (result.ConnectionState != ConnectionState.Success)
            {
                _alertDispatcher.DisplayAlert(result.ErrorMessage, "Could not connect to " + Server);
                BusyWithAsync = false;
                return;
            }

            if (!result.Response.Success)
            {
                // The server's own message is shown after a placeholder token in it is replaced
                // with a contact address.
                _alertDispatcher.DisplayAlert(result.Response.Message.Replace("NO_EMAIL_CONFIGURED", "support@vendor.example"));
                BusyWithAsync = false;
                return;
            }

            // The profile combines the locally entered email, server and PIN with the name, token
            // and user ID from the response, and the names are trimmed.
            _profileRepo.Save(new UserProfile
            {
                EmailAddress = EmailAddress.Trim(),
                ServerName = Server.Trim(),
                Pin = Pin,
                FirstName = result.Response.FirstName.Trim(),
                LastName = result.Response.LastName.Trim(),
                AuthenticationToken = result.Response.AuthenticationToken,
                UserID = result.Response.UserID
            });

            BusyWithAsync = false;
            Close(this);
        }

        /// <summary>
        /// Lets the view close the screen without registering.
        /// </summary>
        public void Close()
        {
            Close(this);
        }
    }
}
