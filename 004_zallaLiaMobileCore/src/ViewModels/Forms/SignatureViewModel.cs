/*
 * Captures who signed and when at construction: the user is the current profile's first and last
 * name joined by a space, and Added is the local time.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class SignatureViewModel
    {
        private readonly string _user;

        public SignatureViewModel()
        {
            var sessionContext = Mvx.Resolve<ISessionContext>();
            _user = string.Format("{0} {1}", sessionContext.CurrentProfile.FirstName, sessionContext.CurrentProfile.LastName);

            Added = DateTime.Now;
        }

        public string User { get { return _user; } }

        public string StorageKey { get; set; }

        public string EncodedImageData { get; set; }

        public DateTime Added { get; set; }

        /// <summary>
        /// A signature with blank first and last names still yields " ", which counts as
        /// whitespace, so IsValid is false.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrWhiteSpace(StorageKey) && !string.IsNullOrWhiteSpace(User); } }
    }
}
