/*
 * Shows a system date picker for a form field and writes the chosen date back into the field's
 * DateTimeValue. The dialog opens on the field's stored date, or on today when the field is empty.
 * When the user confirms, the chosen day replaces the date part and any time of day already stored
 * is kept. The fragment is retained across configuration changes, so the field reference survives
 * rotation.
 */
using System;
using Cirrious.MvvmCross.Binding;
using Fragment = Android.App.DialogFragment;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Java.Util;
using System.Globalization;
using AndroidX.Fragment.App;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Calendar = Java.Util.Calendar;
using DatePickerDialog = Android.App.DatePickerDialog;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    [Activity(Label = "Date Picker")]
    public class DatePickerDialogFragment : MvxDialogFragment, DatePickerDialog.IOnDateSetListener
    {
        //          http://developer.android.com/guide/topics/ui/controls/pickers.html
        
        private readonly FormFieldViewModel _field;

        /// <summary>
        /// The system uses this form when it recreates the fragment; it leaves _field null, so
        /// OnDateSet then does nothing.
        /// </summary>
        public DatePickerDialogFragment()
        {
            RetainInstance = true;
        }

        public DatePickerDialogFragment(FormFieldViewModel field)
        {
            RetainInstance = true;
            _field = field;
        }                                 

        

        public override Dialog OnCreateDialog(Bundle savedInstanceState)           
        {
            // Use the current date as the default date in the picker
             var calendar = Calendar.Instance;
            int selectedYear= calendar.Get(CalendarField.Year);
            int selectedMonth= calendar.Get(CalendarField.Month);
            int selectedDay = calendar.Get(CalendarField.DayOfMonth);

            if (_field?.DateTimeValue != null)
            {
                selectedYear = _field.DateTimeValue.Value.Year;
                // Java months count from zero and DateTime months from one: a December value,
                // Month 12, opens the picker on 11.
                selectedMonth = _field.DateTimeValue.Value.Month - 1;
                selectedDay = _field.DateTimeValue.Value.Day;
            }

            // Create a new instance of DatePickerDialog and return it
            DatePickerDialog dialog = new DatePickerDialog(Activity, this, selectedYear, selectedMonth, selectedDay);
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int month, int day)
        {
            // A fragment recreated by the system has no field to update.
            if (_field == null)
                return;

            // Turns the picker's zero-based month back into DateTime's range, e.g. 0 for January
            // becomes 1.
            month = month + 1;
            if (_field.DateTimeValue != null)
            {
                var existing = _field.DateTimeValue.Value;
                // Keeps the hour, minute and second of the stored value; fractions of a second are
                // not carried over.
                _field.DateTimeValue = new DateTime(year, month, day, existing.Hour, existing.Minute, existing.Second);    
            }
            else
            {
                // With no earlier value the result falls at midnight.
                _field.DateTimeValue = new DateTime(year, month, day);
            }
        }
    }
}
