/*
 * Scans a QR code with the ZXing mobile scanner and hands the decoded value to QrScanViewModel.
 * The button click starts the scan and parses the text into a QrScanResult. The result's project
 * ID is checked against the session's current project, and a matching code passes its option group
 * value sync ID to the view model. A mismatched or unparsable code shows a dialog whose OK button
 * navigates back.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.CrossCore;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.Services;
using ZXing.Mobile;

namespace zallaLia.Mobile.Android.Views.Project
{
    public class QrCodeScanerFragment : MvxFragment
    {
        private MobileBarcodeScanner _scanner;
        /// <summary>
        /// Used only to compare the scanned project ID with the session's current project.
        /// </summary>
        private readonly ISessionContext _sessionContext;

        public new QrScanViewModel ViewModel
        {
            get { return (QrScanViewModel)DataContext; }
        }

        public QrCodeScanerFragment()
        {            
            _sessionContext = Mvx.Resolve<ISessionContext>();
        }           

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            this.RetainInstance = true;

            // Created with each new view; the two texts are shown over the camera screen while
            // scanning.
            _scanner = new MobileBarcodeScanner
            {
                BottomText = "Device will automaticaly scan the QR Code",
                TopText = "Point your device's camera to the QR Code"
            };         

            var view = this.BindingInflate(Resource.Layout.fragment_qrcode_scan, null);
            var scanButton = view.FindViewById<Button>(Resource.Id.ButtonScanCode);
            scanButton.Click += QrCodeScan;

            return view;
        }

        /// <summary>
        /// async void because it is a Click handler; the whole body sits inside the try so scan and
        /// parse failures do not escape the handler.
        /// </summary>
        private async void QrCodeScan(object sender, EventArgs e)
        {
            try
            {
                var syncId = 1;

                // Awaits until the scanner screen closes with a result.
                var scanResult = await _scanner.Scan();
                QrScanResult result = QrScanResult.FromString(scanResult.Text);

                // A code for another project is rejected before the view model sees it.
                if (result.ProjectId != _sessionContext.CurrentProject.ProjectID)
                {
                    DialogBuilder confirmExit = new DialogBuilder(this.Context);
                    confirmExit.SetTitle("QR code not recognized");
                    confirmExit.SetPositiveButton("OK", (o, args) => { this.ViewModel.GoBack(); });
                    confirmExit.Show();
                    return;
                }

                syncId = result.OptionGroupValueSyncId;
                // The boolean returned here alone decides whether the dialog below appears.
                var foundItem = ViewModel.ProcessOptionGroupValueId(syncId, true);

                if (foundItem)
                {
                    DialogBuilder confirmExit = new DialogBuilder(this.Context);
                    confirmExit.SetTitle("QR not assigned");
                    confirmExit.SetPositiveButton("OK", (o, args) => { this.ViewModel.GoBack(); });
                    confirmExit.Show();
                }
            }
            catch (Exception ex)
            {
                var type = ex.GetType();
                // Compares the exact type, so only FormatException itself gets a dialog; any other
                // exception, including subclasses, ends the handler with nothing shown.
                if (type == typeof(FormatException))
                {
                    DialogBuilder confirmExit = new DialogBuilder(this.Context);
                    confirmExit.SetTitle("QR code not recognized");
                    confirmExit.SetPositiveButton("OK", (o, args) => { this.ViewModel.GoBack(); });
                    confirmExit.Show();

                    return;
                }
            }

        }
    }
}
