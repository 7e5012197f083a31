/*
 * A fragment that shows one date question from an input window entry, lets the user pick a date
 * through a DatePickerFragment dialog, and writes the result back into the entry. NewInstance
 * stores the entry, project details and fragment manager. OnCreate seeds IevNew from IevOld and
 * loads dt, where DateTime.MinValue means no date. Each picked date refreshes the label and runs
 * GetValueNow, which turns the date into a yyyymmdd number, checks it and shows any error text.
 * After the first layout pass the view's height is reported once to the hosting context that
 * OnAttach cast to FragmentHeightListener.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using String = System.String;

namespace VeldaTro.Britenix.Portable.Library
{
    public class DateFragment : Android.App.Fragment
    {
        /// <summary>
        /// Implemented by the hosting context, which receives this fragment's measured height with
        /// the entry name as the tag.
        /// </summary>
        public interface FragmentHeightListener
        {
            void FragmentHeight(int FragHeight, string FragTag);
        }


        private Button ShowDatePicker;
        DateTime dt;
        TextView selectedDate;
        Android.Views.View v;

        Bundle b;

        InputWindowEntry iwe;
        private ProjectDetailsPortable pdp;

        FragmentManager fragmentManager;
        private string strErrorShowing;

        public int Height { get; set; }

        /// <summary>
        /// The entry, project and fragment manager are set straight on the new instance; later
        /// methods depend on iwe and pdp being set.
        /// </summary>
        public static DateFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn, FragmentManager fragmentManagerIn)
        {
            DateFragment frag1 = new DateFragment
            {
                iwe = iweIn,
                pdp = pdpIn,
                fragmentManager = fragmentManagerIn,
            };

            return frag1;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //These are the arguments that were setup earlier with the data we'll use
            b = this.Arguments;
            // Without an entry, dt keeps its default and IevNew is left alone.
            if (iwe == null)
            {
                return;
            }

            // AnswerLock is carried over into IevNew, and any other old status restarts as
            // Untouched; both keep the old value.
            if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
            else
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);

            // A stored value is cast to DateTime, so it must hold a boxed DateTime;
            // DateTime.MinValue stands for "not set" in every method here.
            if (iwe.IevNew.ObjectValue != null)
            {
                dt = (DateTime)iwe.IevNew.ObjectValue;
            }
            else
                dt = DateTime.MinValue;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                //Setup our view and pass it to the user
                v = inflater.Inflate(Resource.Layout.FragDate, container, false);

                //Set our two labels
                if (iwe != null)
                {
                    TextView Label = (TextView)v.FindViewById(Resource.Id.DateQuestionLabel);
                    TextView sInstruct = (TextView)v.FindViewById(Resource.Id.DateInstructLabel);
                    ShowDatePicker = (Button)v.FindViewById(Resource.Id.ShowDatePickerButton);
                    selectedDate = v.FindViewById<TextView>(Resource.Id.txvDate);

                    // Question and instruction are scanned together, so one character in U+0600 to
                    // U+06FF in either text right-aligns both labels.
                    var sSample = iwe.StrQuestion + " " + iwe.StrInstruct;
                    foreach (char c in sSample.ToCharArray())
                    {
                        //See if any character is Arabic or Persian or Urdu
                        if (c >= 0x600 && c <= 0x6FF)
                        {
                            //Set to Right->Left layout - but just for these two
                            Label.Gravity = GravityFlags.Right;
                            sInstruct.Gravity = GravityFlags.Right;

                        }
                    }

                    Label.Text = iwe.StrQuestion;
                    sInstruct.Text = iwe.StrInstruct;

                    ShowDatePicker.Click += ShowDate_OnClick;
                }

                UpdateDate();

                return v;
            }
            catch (Exception)
            {
                // Any failure while building the view leaves the fragment with no view.
                return null;
            }
        }

        public void UpdateDate()
        {
            // A real date is shown in short form and checked at once through GetValueNow, which
            // updates IevNew and the error text.
            if (dt == DateTime.MinValue)
                selectedDate.Text = "Not Set";
            else
            {
                selectedDate.Text = dt.ToShortDateString();
                GetValueNow();
            }
        }

        private void ShowDate_OnClick(object sender, EventArgs eventArgs)
        {
            // The callback stores the picked date and refreshes the label, so every pick runs the
            // checks again.
            DatePickerFragment frag = DatePickerFragment.NewInstance(date =>
           {
               dt = date;
               UpdateDate();
           }
           );

            frag.Show(fragmentManager, DatePickerFragment.TAG);
        }

        public bool Validate()
        {
            // A blank date is accepted only when the question allows blanks; IevNew then becomes
            // ManualValue with no object value.
            var qve = (QuestionEntry)iwe.Entry;

            if (qve.BlankAllowed && dt == DateTime.MinValue)
            {
                //This is OK since skip were allowed. Set to Skip
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);  //only one used for dates

                return true;
            }

            // On failure the whole view turns IndianRed and the error text bold; success sets the
            // background back to white.
            TextView tv = v.FindViewById<TextView>(Resource.Id.DateError);

            if (GetValueNow())
            {
                v.SetBackgroundColor(Android.Graphics.Color.White);
                return true;
            }
            else
            {
                v.SetBackgroundColor(Android.Graphics.Color.IndianRed);
                tv.SetTypeface(tv.Typeface, Android.Graphics.TypefaceStyle.Bold);
                return false;
            }
        }

        /// <summary>
        /// Find the new date value
        /// </summary>
        private bool GetValueNow()
        {
            // With no date set this returns false and leaves IevNew unchanged.
            bool bOK = false;
            if (dt != DateTime.MinValue)
            {
                //Translate the date into a number
                try
                {
                    // For example, 5 March 2024 gives 2024*10000 + 3*100 + 5 = 20240305, which
                    // "D8" formats as eight digits.
                    int iTest = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                    iwe.Dlit = iwe.Qve.IsValidValue(iTest.ToString("D8"));       //date is yyyymmdd

                    // Only the date part is stored on success; a failed value becomes ManualFaulty
                    // with no value.
                    if (iwe.Dlit == DataLogItemTypes.NoIssue)
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, dt.Date);
                    else
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty);

                    // IsValueOK then runs the entry's own check and refreshes the shown error.
                    bOK = IsValueOK(InputWhenChecking.Changed);
                }
                catch (Exception)
                {
                    // An exception keeps the old value under ManualFaulty and records ErrorFaulty.
                    iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
                    iwe.Dlit = DataLogItemTypes.ErrorFaulty;
                    bOK = false;
                }
            }

            return bOK;
        }

        internal bool IsValueOK(InputWhenChecking iwc)
        {
            // ManualFaulty values skip CheckNewValue, so the Dlit set by IsValidValue stands.
            if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
                iwe.CheckNewValue(iwc);         //sets iev

            string sError = iwe.GetItemTypeText();

            // Out-of-range messages have the entry's valid range appended.
            if (iwe.Dlit == DataLogItemTypes.ErrorValueOutOfRange)
                sError = sError + " " + iwe.Entry.ShowValidRange();

            //Set this as new text to show
            if (strErrorShowing != sError)
            {
                // The error is sent to pdp and written to the DateError view only when its text
                // changes, so a repeated message raises no new event.
                strErrorShowing = sError;
                pdp.DoInputShowError(this, new EventArgsString(strErrorShowing));

                TextView tv = v.FindViewById<TextView>(Resource.Id.DateError);
                tv.Text = strErrorShowing;
            }

            //And return the result of the test
            if (iwe.Dlit == DataLogItemTypes.NoIssue)
                return true;
            else
                return false;

        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            try
            {
                // A context that does not implement the interface makes the cast throw; the
                // message is toasted and mCallback stays null.
                mCallback = (FragmentHeightListener)context;
            }
            catch (Exception ex)
            {
                Toast.MakeText(context, "Date fragment, " + ex.Message, ToastLength.Long).Show();
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // GlobalLayout fires on every layout pass; the handler acts only on the first.
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        /// <summary>
        /// Counts height reports, which stop after one.
        /// </summary>
        int times = 0;

        private FragmentHeightListener mCallback;

        private void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            if (times < 1)
            {
                // The height is kept on both the fragment and the entry before the host is told.
                Height = this.View.Height;
                iwe.Height = Height;
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times++;
            }
        }

    }

}
