/*
 * A dialog fragment that opens an Android DatePickerDialog on today's date and passes the chosen
 * date, as a DateTime, to the callback given to NewInstance.
 */
using Android.App;
using Android.OS;
using System;
using System.Linq;

namespace VeldaTro.Britenix.Portable.Library
{
    public class DatePickerFragment : DialogFragment,
                                      DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Built from "X:" plus the upper-cased class name; used both as the fragment tag and as
        /// the log tag.
        /// </summary>
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            var frag = new DatePickerFragment();
            frag._dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = DateTime.Now;
            // Android date pickers count months from zero, so the current month is reduced by one
            // here and raised again in OnDateSet.
            DatePickerDialog dialog = new DatePickerDialog(Activity,
                                                            this,     //Listener called when the date is set
                                                            currently.Year,
                                                            currently.Month -1,
                                                            currently.Day);

            return dialog;
        }

        /// <summary>
        /// Starts as an empty delegate, so OnDateSet can call it even when NewInstance was not
        /// used.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };

        public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
			//Month from the picker is 0-11, changed to 1-12
			DateTime selectedDate = new DateTime(year, monthOfYear+1, dayOfMonth);
			Android.Util.Log.Debug(TAG, selectedDate.ToLongDateString());
			_dateSelectedHandler(selectedDate);
        }

    }

}
