/*
 * Shows one survey question with a whole-number text box and records what is typed into the shared
 * InputWindowEntry. newInstance hands in the entry and project details. OnCreate resets the new
 * value to untouched or locked while keeping the old value, and OnCreateView fills in the labels
 * and any previous answer. Validate parses the text through GetValueNow, which can raise the
 * completed-entry event on pdp once the number fills its width. IsValueOK publishes errors through
 * pdp and an on-screen label. After the first layout pass, the fragment's height is stored on the
 * entry and passed to the attached context through FragmentHeightListener.
 */
using System;

using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Fragment for data entry a whole number.
    /// </summary>
    public class IntegerFragment : Android.App.Fragment
    {
        private View v;
        private EditText intInput;
        private Bundle b;

        private InputWindowEntry iwe;
        private ProjectDetailsPortable pdp;
        private string strErrorShowing;

        private MainActivity ma
        {
            get { return (MainActivity)Activity; }
        }

        /// <summary>
        /// The height of this fragment, needed to place the next.
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// The number of times the height for this fragment has been calculated.
        /// </summary>
        private int times;

        /// <summary>
        /// Standard new instance.
        /// </summary>
        /// <param name="iweIn">Project InputWindowEntry.</param>
        /// <param name="pdpIn">Project Details.</param>
        /// <returns>The fragement object.</returns>
        public static IntegerFragment newInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
        {
            // The entry and project details are held in fields, so the Arguments bundle stays
            // empty.
            IntegerFragment f = new IntegerFragment { pdp = pdpIn, iwe = iweIn };

            Bundle b = new Bundle();
            f.Arguments = b;
            return f;
        }

        /// <summary>
        /// Standard OnCreate.
        /// </summary>
        /// <param name="savedInstanceState">Bundle.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            b = Arguments;

            // A locked answer stays locked, and anything else starts as Untouched. Both carry the
            // old object value, so an entry the user never edits keeps its previous answer.
            if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
            }
            else
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            v = inflater.Inflate(Resource.Layout.fragInt, container, false);
            TextView question = v.FindViewById<TextView>(Resource.Id.dispValue);
            TextView instruct = v.FindViewById<TextView>(Resource.Id.dispInstruction);
            intInput = v.FindViewById<EditText>(Resource.Id.textValue);

            string str = iwe.StrQuestion + " " + iwe.StrInstruct;

            char[] charArr = str.ToCharArray();

            foreach (char ch in charArr)
            {
                // Any character in the Arabic Unicode block (U+0600 to U+06FF) right-aligns both
                // labels. The loop keeps scanning after a match and sets the same gravity again.
                if (ch >= 0x0600 && ch <= 0x06ff)
                {
                    question.Gravity = GravityFlags.Right;
                    instruct.Gravity = GravityFlags.Right;
                }
            }
            question.Text = iwe.StrQuestion;
            instruct.Text = iwe.StrInstruct;

            // Prefills the box with the previous answer, if there is one.
            if (iwe.IevOld.ObjectValue != null)
            {
                intInput.Text = iwe.IevOld.ObjectValue.ToString();
            }
            return v;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Value has to be valid to let survey page move on.
        /// </summary>
        /// <returns>True if valid.</returns>
        public bool Validate()
        {
            QuestionEntry qe = (QuestionEntry)iwe.Entry;

            // An empty box is accepted at once when blanks are allowed, with no range check and no
            // error update. Whitespace-only text is not empty here, so it goes on to GetValueNow.
            if (qe.BlankAllowed && string.IsNullOrEmpty(intInput.Text))
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);

                return true;
            }

            bool iVN = GetValueNow();

            if (iVN)
            {
                v.SetBackgroundColor(Color.White);

                return true;
            }

            // A failed check tints the whole fragment red, and a later pass turns it white again.
            v.SetBackgroundColor(Color.IndianRed);
            
            return false;
        }

        /// <summary>
        /// Set the value of this data entry window.
        /// </summary>
        /// <returns>True if value is valid.</returns>
        private bool GetValueNow()
        {
            try
            {
                // Blank or whitespace text is a manual value with no number and no log item, but
                // IsValueOK at the end still runs the entry's own checks on it.
                if (string.IsNullOrWhiteSpace(intInput.Text))
                {
                    iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
                    iwe.Dlit = DataLogItemTypes.None;
                }
                else
                {
                    // The raw text is checked first; only text judged valid (None) is parsed.
                    iwe.Dlit = iwe.Qve.IsValidValue(intInput.Text);

                    if (iwe.Dlit == DataLogItemTypes.None)
                    {
                        // Parsing can still throw, for example on a number outside the range of
                        // long. The catch below handles that.
                        long lnew = long.Parse(intInput.Text);

                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, lnew);

                        // Moves on only when the digit count equals DataWidth. With DataWidth 3,
                        // typing 123 moves on if the value is OK, while 042 parses to 42 (length
                        // 2) and does not. A minus sign counts, so -12 has length 3.
                        if (iwe.Qve != null && iwe.Qve.MoveOnFull && (lnew.ToString().Length == iwe.Qve.DataWidth) && IsValueOK(InputWhenChecking.Changed))
                        {
                            // Move on!!
                            pdp.DoInputCompletedEntry(this, new EventArgsComplete(false, true));
                            // Returning here skips the second IsValueOK call at the end.
                            return true;
                        }
                    }
                    else
                    {
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty);
                    }
                }
            }
            catch (Exception)
            {
                // Marks the entry faulty but keeps the old value, and logs it as ErrorFaulty.
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
                iwe.Dlit = DataLogItemTypes.ErrorFaulty;
            }

            return IsValueOK(InputWhenChecking.Changed);
        }

        internal bool IsValueOK(InputWhenChecking iwc)
        {
            // Faulty entries skip CheckNewValue, so the log type set during parsing is kept.
            if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
            {
                iwe.CheckNewValue(iwc);
            }

            string strError = iwe.GetItemTypeText();

            if (iwe.Dlit != DataLogItemTypes.None)
            {
                strError += " " + iwe.Entry.ShowValidRange();
            }

            // strErrorShowing starts null, so the first check always publishes. After that, the
            // event and the label update fire only when the message text changes.
            if (strErrorShowing != strError)
            {
                strErrorShowing = strError;
                pdp.DoInputShowError(this, new EventArgsString(strError));

                TextView err = v.FindViewById<TextView>(Resource.Id.dispValError);
                err.Text = strErrorShowing;
            }


            if (iwe.Dlit == DataLogItemTypes.None)
            {
                return true;
            }

            return false;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            try
            {
                // If the context does not implement the listener, the cast throws, a toast shows
                // the message and mCallback stays null.
                mCallback = (FragmentHeightListener)context;
            }
            catch (Exception e)
            {
                Android.Widget.Toast.MakeText(context, "Integer fragment, " + e.Message, Android.Widget.ToastLength.Long).Show();
            }            
        }

        /// <summary>
        /// Callback for getting fragment height.
        /// </summary>
        public interface FragmentHeightListener
        {
            /// <summary>
            /// Method for callback.
            /// </summary>
            /// <param name="FragHeight">Height of fragment being called.</param>
            /// <param name="FragTag">Tag of calling fragment.</param>
            void FragmentHeight(int FragHeight, string FragTag);
        }

        private FragmentHeightListener mCallback;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The handler is never removed, so the times counter limits it to one report.
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        private void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            if (times < 1)
            {
                // Reads the fragment's root view height and reports it tagged with the entry name.
                Height = View.Height;
                iwe.Height = Height;
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times++;
            }
        }
    }
}
