/*
 * Lets the interviewer pick a time of day for a question entry and stores it as the entry's new
 * value. The time button opens a TimePickerFragment dialog, whose callback passes back the picked
 * hour and minute, sets dt and calls UpdateTime. dt is the shared state: DateTime.MinValue means
 * no time yet, and any other value is shown and passed through GetValueNow. GetValueNow
 * range-checks the time as a six-digit string and stores it dated the day after MinValue. Validate
 * colours the view from that result, and the height goes to the host through
 * IFragmentHeightListener after the first layout.
 */
using System;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Graphics;
using VeldaTro.Britenix.Portable.Library;

namespace VeldaTro.Britenix
{
	public class TimeFragment : Fragment
	{
		private Button ShowTimePicker;
		/// <summary>
		/// The chosen time; DateTime.MinValue means not set, and only the hour and minute of any
		/// other value are used.
		/// </summary>
		private DateTime dt;
		private TextView selectedTime;
		private View v;
		private Bundle b;
		private InputWindowEntry iwe;
		private ProjectDetailsPortable pdp;
		/// <summary>
		/// Supplied by NewInstance and used to show the picker dialog.
		/// </summary>
		private FragmentManager fragmentManager;
		private string strErrorShowing;
		private IFragmentHeightListener mCallback;
		public int Height { get; set; }

		public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
		{
			/// <summary>
			/// Tag for showing the dialog and for log output.
			/// </summary>
			public static readonly string TAG = "X:" + typeof(TimePickerFragment).Name.ToUpper();

			public static TimePickerFragment NewInstance(Action<DateTime> onTimeSelected)
			{
				TimePickerFragment frag = new TimePickerFragment();
				frag._timeSelectedHandler = onTimeSelected;
				return frag;
			}

			public override Dialog OnCreateDialog(Bundle savedInstanceState)
			{
				DateTime currentTime = DateTime.Now;
				// The dialog opens at the current time in 24-hour mode, not at any time already
				// chosen.
				var dialog = new TimePickerDialog(Activity, this, currentTime.Hour, currentTime.Minute, true);
				return dialog;
			}

			/// <summary>
			/// The default is empty, so a picker made without NewInstance ignores a picked time.
			/// </summary>
			Action<DateTime> _timeSelectedHandler = delegate {
			};

			public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
			{
				DateTime dt = DateTime.MinValue.AddDays(1);
				// Only hour and minute matter. The date is fixed at the day after MinValue's day,
				// so midnight differs from the unset value and values compare by time alone.
				DateTime selectedTime = new DateTime(dt.Year, dt.Month, dt.Day, hourOfDay, minute, 0);
				Android.Util.Log.Debug(TAG, selectedTime.ToLongTimeString());
				_timeSelectedHandler(selectedTime);
			}
		}
		public static TimeFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn, FragmentManager fragmentManagerIn)
		{
			var TF = new TimeFragment() { iwe = iweIn, pdp = pdpIn, fragmentManager = fragmentManagerIn };
			return TF;
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			b = Arguments;
			// Without an entry, dt stays default(DateTime), which equals MinValue, so the time
			// shows as not set.
			if (iwe == null)
			{
				return;
			}
			if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
			{
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
			}
			else
			{
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
			}
			if (iwe.IevNew.ObjectValue != null)
			{
				// The old value must box a DateTime or this cast throws; its date is ignored
				// later, since GetValueNow uses only the hour and minute.
				dt = (DateTime)iwe.IevNew.ObjectValue;
			}
			else
			{
				dt = DateTime.MinValue;
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			try
			{
				v = inflater.Inflate(Resource.Layout.TimeLayout, container, false);
				if (iwe != null)
				{
					var tvQuestion = v.FindViewById<TextView>(Resource.Id.TimeQuestionView);
					var tvInstruction = v.FindViewById<TextView>(Resource.Id.TimeInstructionView);
					ShowTimePicker = v.FindViewById<Button>(Resource.Id.TimeButton);
					selectedTime = v.FindViewById<TextView>(Resource.Id.TimeSelectedTime);
					//Check for Arabic text and right-align if so
					string strToShow = iwe.StrQuestion + " " + iwe.StrInstruct;
					var chars = strToShow.ToCharArray();
					foreach (char c in chars)
					{
						if (c >= 0x600 && c <= 0x6ff)
						{
							tvQuestion.Gravity = GravityFlags.Right;
							tvInstruction.Gravity = GravityFlags.Right;
							break;
						}
					}
					tvQuestion.Text = iwe.StrQuestion;
					tvInstruction.Text = iwe.StrInstruct;
					ShowTimePicker.Click += ShowTime_OnClick;
				}
				// Shows the existing value and, if one is set, checks and stores it at once.
				UpdateTime();
				return v;
			}
			catch (Exception)
			{
				return null;
			}
		}
		public void UpdateTime()
		{
			if(dt == DateTime.MinValue)
            {
				selectedTime.Text = "Not Set";
            }
            else
            {
				selectedTime.Text = dt.ToShortTimeString();
				// Storing on every display keeps IevNew in step with the shown time and refreshes
				// the status text.
				GetValueNow();
            }

		}

		void ShowTime_OnClick(object sender, EventArgs eventArgs)
		{
			// Runs when the dialog reports a time; it replaces dt, then refreshes both the display
			// and the stored value.
			TimePickerFragment frag = TimePickerFragment.NewInstance(delegate (DateTime time)
			{
				dt = time;
				UpdateTime();
			});
			frag.Show(fragmentManager, TimePickerFragment.TAG);
		}
		public bool Validate()
		{
			// An unset time passes only when blanks are allowed, storing an empty ManualValue;
			// otherwise GetValueNow returns false and the view turns red.
			if (dt == DateTime.MinValue)
			{
				//Get the qe to know if it is blank allowed
				QuestionEntry qe = (QuestionEntry)iwe.Entry;
				if (qe.BlankAllowed)
				{
					iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
					return true;
				}
			}
			TextView tvStatus = v.FindViewById<TextView>(Resource.Id.TimeStatus);
			if (GetValueNow())
			{
				v.SetBackgroundColor(Color.White);
				return true;
			}
			v.SetBackgroundColor(Color.IndianRed);
			tvStatus.SetTypeface(tvStatus.Typeface, TypefaceStyle.Bold);
			return false;
		}
		private bool GetValueNow()
		{
			try
			{
				if (dt == DateTime.MinValue)
				{
					// With no time chosen, returns false without touching IevNew or the status
					// text.
					return false;
				}
				// Example: 9:05 gives 90500, formatted as "090500", and 14:30 gives "143000"; the
				// seconds are always 00.
				int iNice = (dt.Hour * 10000) + (dt.Minute * 100);
				//20150612:CheckValueInRange coded into IsValidValue.
				iwe.Dlit = iwe.Qve.IsValidValue(iNice.ToString("D6"));
				if (iwe.Dlit == DataLogItemTypes.NoError)
				{
					// The value is re-dated to the day after MinValue, as the picker does, so only
					// the hour and minute are kept.
					DateTime dtOld = DateTime.MinValue.AddDays(1);
					DateTime dtUse = new DateTime(dtOld.Year, dtOld.Month, dtOld.Day, dt.Hour, dt.Minute, 0);
					iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, dtUse);
				}
				else
				{
					//Force to redisplay the value that can be read
					iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty);
				}
				if (IsValueOK(InputWhenChecking.Changed))
				{
					return true;
				}
			}
			catch (Exception E)
			{
				// Any exception keeps the old value but marks it faulty with ErrorFaulty.
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
				iwe.Dlit = DataLogItemTypes.ErrorFaulty;
				return false;
			}
			return false;
		}
		internal bool IsValueOK(InputWhenChecking iwc)
		{
			// A faulty value is not rechecked, so the Dlit from IsValidValue stands.
			if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
			{
				iwe.CheckNewValue(iwc);
			}
			string strError = iwe.GetItemTypeText();
			if (iwe.Dlit == DataLogItemTypes.ErrorValueOutOfRange)
			{
				// Out-of-range errors add the entry's valid range to the message.
				strError = strError + " " + iwe.Entry.ShowValidRange();
			}
			// The status view and DoInputShowError are refreshed only when the text changes.
			if (strErrorShowing != strError)
			{
				strErrorShowing = strError;
				pdp.DoInputShowError(this, new EventArgsString(strError));
				TextView tvStatus = v.FindViewById<TextView>(Resource.Id.TimeStatus);
				tvStatus.Text = strErrorShowing;
			}
			if (iwe.Dlit == DataLogItemTypes.NoError)
			{
				return true;
			}
			return false;
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			try
			{
				// If the host does not implement IFragmentHeightListener, only a toast is shown
				// and mCallback stays null.
				mCallback = (IFragmentHeightListener)context;
			}
			catch (Exception ex)
			{
				Toast.MakeText(context, "Time fragment, " + ex.Message, ToastLength.Long).Show();
			}
		}
		public interface IFragmentHeightListener
		{
			void FragmentHeight(int FragHeight, string FragTag);
		}
		int times;

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// Reports the height after the first layout only; the times guard ignores later
			// passes.
			view.ViewTreeObserver.GlobalLayout += (s, e) =>
			{
				if (times < 1)
				{
					Height = View.Height;
					//This required to sort out anything bigger than one screen.
					iwe.Height = Height;
					mCallback.FragmentHeight(Height, iwe.Entry.Name);
					times++;
				}
			};
		}
	}

}
