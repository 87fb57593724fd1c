/*
 * Shows a system time picker for a form field and writes the chosen time into its DateTimeValue.
 * The dialog opens on the current time, in 12- or 24-hour style as the device is set. The fragment
 * is retained across configuration changes, so the field reference survives rotation.
 */
using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Lang;
using Fragment = AndroidX.Fragment.App.Fragment;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Views;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Object = Java.Lang.Object;
using Java.Util;
using Calendar = Java.Util.Calendar;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    [Activity]
    public class TimePickerDialogFragment : MvxDialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        private readonly FormFieldViewModel _field;

        /// <summary>
        /// The system uses this form when it recreates the fragment; _field stays null, so
        /// OnTimeSet then does nothing.
        /// </summary>
        public TimePickerDialogFragment()
        {
            RetainInstance = true;
        }

        public TimePickerDialogFragment(FormFieldViewModel field) 
        {
            RetainInstance = true;
            _field = field;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)            
        {
            Calendar calendar = Calendar.Instance;
            int hour = calendar.Get(CalendarField.HourOfDay);
            int minute = calendar.Get(CalendarField.Minute);

            // Create a new instance of TimePickerDialog and return it
            return new TimePickerDialog(Activity, this, hour, minute, DateFormat.Is24HourFormat(Activity));
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // A fragment recreated by the system has no field to update.
            if (_field == null)
                return;

            if (_field.DateTimeValue != null)
            {
                var existing = _field.DateTimeValue.Value;
                // Keeps the stored date and replaces the time, with seconds set to zero: a value
                // at 09:15:30 becomes 14:05:00 when 14:05 is picked.
                _field.DateTimeValue = new DateTime(existing.Year, existing.Month, existing.Day, hourOfDay,
                    minute, 0);
            }
            else
            {
                // With no earlier value, the time is placed on DateTime's minimum date, year 1,
                // month 1, day 1.
                _field.DateTimeValue = new DateTime(1, 1, 1, hourOfDay, minute, 0);    
            }
        }
    }
}
