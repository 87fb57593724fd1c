/*
 * Form field view model for one record field. Name, value, file storage key, hyperlink text and a
 * links flag each raise property change when set. OpenLink opens Value in the device browser when
 * it is an http or https address. ShowLinkedRecords navigates to the records linked to this
 * field's ID.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordFieldViewModel : FormFieldViewModel
    {
        private IMvxWebBrowserTask _webBrowser;
        private readonly int _fieldID;
        private string _name;
        private string _value;
        private string _fileStorageKey;
        private string _hyperlinkText;
        private bool _hasLinks;

        /// <summary>
        /// The parameterless constructor leaves _fieldID at 0, so ShowRecords then passes 0 as the
        /// field ID.
        /// </summary>
        public RecordFieldViewModel() { }
        public RecordFieldViewModel(int fieldID, string name, string value, string fileStorageKey, string url, bool hasLinks)
        {
            _fieldID = fieldID;
            _name = name;
            _value = value;
            _fileStorageKey = fileStorageKey;
            _hyperlinkText = url;
            _hasLinks = hasLinks;
        }

        /// <summary>
        /// Name and value are joined by a tab; for example, name "Status" and value "Open" give
        /// "Status\tOpen".
        /// </summary>
        public override string ToString()
        {
            return _name + "\t" + _value;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public string FileStorageKey
        {
            get { return _fileStorageKey; }
            set
            {
                _fileStorageKey = value;
                RaisePropertyChanged(() => FileStorageKey);
            }
        }

        public string HyperlinkText
        {
            get { return _hyperlinkText; }
            set
            {
                _hyperlinkText = value;
                RaisePropertyChanged(() => HyperlinkText);
            }
        }

        public bool HasLinks
        {
            get { return _hasLinks; }
            set
            {
                _hasLinks = value;
                RaisePropertyChanged(() => HasLinks);
            }
        }

        /// <summary>
        /// A new command is built on every read, and its can-execute check always returns true.
        /// </summary>
        public ICommand OpenLinkCommand => new MvxCommand(OpenLink, () => true);

        public ICommand ShowLinkedRecords => new MvxCommand(ShowRecords);

        public void OpenLink()
        {
            // The browser task is resolved again on each call rather than once per instance.
            _webBrowser = Mvx.Resolve<IMvxWebBrowserTask>();
            // Value holds the link's address and HyperlinkText its shown text; a link without an
            // address opens nothing.
            if (!string.IsNullOrWhiteSpace(HyperlinkText) && Value != null)
            {
                if (Value.ToLower().StartsWith("http://") || Value.ToLower().StartsWith("https://"))
                {
                    _webBrowser.ShowWebPage(Value.Trim());
                }
            }
        }

        void ShowRecords()
        {
            // The field ID travels in a parameters object so the target view model can look up the
            // records linked to this field.
            ShowViewModel<RecordFieldAssociatedRecordsViewModel>(new RecordFieldAssociatedRecordParameters{ RecordFieldID = _fieldID});
        }
    }
}
